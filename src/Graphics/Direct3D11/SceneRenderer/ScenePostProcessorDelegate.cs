using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    /// <summary>
    /// Runs at registration time to add units and commands to the given context.
    /// </summary>
    [ComVisible(false)] // not visible to COM components
    public delegate void ScenePostProcessorDelegate(IScenePostProcessorRegisterContext context);
}
