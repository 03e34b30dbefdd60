using System.Runtime.InteropServices;

namespace SeldaVik.Runtime
{
    /// <summary>
    /// Viewport manipulation tools.
    /// </summary>
    [ComVisible(false)] // not visible to COM components
    public enum ViewportToolType
    {
        Translate,
        UniformScale,
        Scale,
        Rotate
    }
}
