/*
 * Converts an object, and reports an optional warning flag and message.
 */
namespace SeldaVik.Core
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public interface ITypeConverter
    {
        object Convert(object source);

        bool Warning { get; }
        string WarnMessage { get; }
    }
}
