/*
 * Keys under which post-processing units share intermediate textures, such as linear depth or an
 * HDR luminance map.
 */
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    [ComVisible(false)] // not visible to COM components
    public enum ScenePostProcessorSharedResourceKind
    {
        LinearDepth,
        CircleOfConfusion,
        HdrLuminanceMap,
    }
}
