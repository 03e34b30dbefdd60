/*
 * Exposes one read-only Zio UPath, an absolute directory set once by the static constructor.
 */
using System.Runtime.InteropServices;
using Zio;

namespace SeldaVik.Graphics.Direct3D11.Compositing
{
	[ComVisible(false)]
	public static class BlendShaderPath
	{
		public static readonly UPath Path;

		static BlendShaderPath()
		{
			Path = "/fx/compositing/";
		}
	}
}
