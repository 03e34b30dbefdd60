/*
 * A static graph operator that writes the render path, depth pre-pass, HDR preference and unlit
 * flag into a caller-supplied scene options value.
 */
using System.Drawing;
using System.Runtime.InteropServices;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.D3DCompiler;
using SharpDX.DXGI;

using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;

using SharpDX.Direct3D;
using SeldaVik.Runtime.Attributes;

using SeldaVik;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ComVisible(false)]
	[FunctionLibrary("Option")]
	public static class SceneOpt
	{
		[Metadata("flt.library.graphics.direct3d11.scene.options", "SceneOptions", "Direct3D11", SubCategory = "", Author = "daldetro", HeaderKey = "layers")]
        [Operator()]
        public static void Scene(
            ref SceneRenderOptions output,
            RenderPath renderPath = RenderPath.Forward,
            bool enableDepthPrePass = false,
            bool preferHdr = false,
            bool forceUnlit = false
            )
        {
            // Only these four fields are written through the ref parameter. Every other field of
            // output keeps the value it came in with.
            output.EnableDepthPrepass = enableDepthPrePass;
            output.PreferHdr = preferHdr;
            output.PrefferedRenderPath = renderPath;
            output.ForceUnlit = forceUnlit;
        }
	}
}
