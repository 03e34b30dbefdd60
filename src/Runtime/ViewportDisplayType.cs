using System.Runtime.InteropServices;

namespace SeldaVik.Runtime
{
    /// <summary>
    /// How a viewport draws object bounds.
    /// </summary>
    [ComVisible(false)] // not visible to COM components
    public enum ViewportDisplayType
    {
        BoundingBox,
        BoundingSphere
    }
}
