using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    /// <summary>
    /// Distinguishes an attached context action from a registered unit.
    /// </summary>
    [ComVisible(false)] // not visible to COM components
    public enum ScenePostProcessorCommandType
    {
        ContextCommand,
        Unit,
    }
}
