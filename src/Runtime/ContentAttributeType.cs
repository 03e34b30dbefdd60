using System.Runtime.InteropServices;

namespace SeldaVik.Runtime
{
    /// <summary>
    /// Kinds of attached content.
    /// </summary>
    [ComVisible(false)] // not visible to COM components
    public enum ContentAttributeType
    {
        Texture,
        CustomWidget
    }
}
