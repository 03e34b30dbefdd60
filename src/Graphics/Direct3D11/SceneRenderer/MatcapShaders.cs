/*
 * Holds the single matcap pixel shader described by its ShaderDescriptor attribute and returns it
 * from GetShader until Dispose releases it.
 */
using SharpDX;
using SharpDX.DXGI;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;

using Buffer = SharpDX.Direct3D11.Buffer;
using Device = SharpDX.Direct3D11.Device;
using Resource = SharpDX.Direct3D11.Resource;
using RectangleF = SharpDX.RectangleF;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
	using System;
	using System.Runtime.InteropServices;
	using Core;
	using Core.Graphics;

	[ShaderCollection( "Matcap", SchaderCollectionStorage.PreferShared )]
	[ComVisible(false)]
	public class MatcapShaders : IDisposable
{
		protected Direct3D11GraphicsDevice graphicsDevice;

		[ShaderDescriptor("/fx/scene/materials/MatCapPS.fx", "PS", ShaderByteCodeType.PixelShader)]
		protected PixelShaderResource ps;


		public PixelShaderResource GetShader()
		{
			return ps;
		}

		public void Dispose()
		{
			// SafeDispose sets ps to null, so GetShader returns null after disposal.
			Utilities.SafeDispose( ref ps );
		}
	}
}
