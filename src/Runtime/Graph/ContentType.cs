using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Graph
{
    /// <summary>
    /// Info or user content.
    /// </summary>
    [ComVisible(false)] // not visible to COM components
    public enum ContentType
    {
        Info,
        User
    }

}
