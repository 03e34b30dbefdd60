/*
 * Names the scene post-processing effects, among them ambient occlusion, depth of field, fog,
 * tonemapping, bloom, antialiasing and alpha reset.
 */
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    [ComVisible(false)] // not visible to COM components
    public enum ScenePostProcessorKind
    {
        AmbientOcclusion,
        DepthOfField,
        Bokeh,
        Fog,
        ProjectTexture,
        DrawTransparentObjects,
        Tonemap,
        Bloom,
        Antialias,
        ResetAlpha,
    }
}
