using System.Runtime.InteropServices;

namespace SeldaVik.Runtime
{
    /// <summary>
    /// Places the main parameter at the head or the tail.
    /// </summary>
    [ComVisible(false)] // not visible to COM components
    public enum MainParameterOrder
    {
        Head,
        Tail
    }
}
