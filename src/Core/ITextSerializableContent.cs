/*
 * Content that can be read and written as one text string.
 */
namespace SeldaVik.Core
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public interface ITextSerializableContent
    {
        string TextContent { get; set; }
    }
}
