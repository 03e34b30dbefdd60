/*
 * Holds the premultiply pixel shader in an unmasked and a masked build and returns either one
 * paired with the shared full-screen-triangle vertex shader. The vertex shaders come from the
 * device's collection factory and go back to it on Dispose.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.DXGI;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11.Compositing {
	[ShaderCollection("Premultiply", SchaderCollectionStorage.PreferIsolated)]
	[ComVisible(false)]
	public sealed class  PremultiplyShaders : IDisposable {
		Direct3D11GraphicsDevice graphicsDevice;
		FullScreenTriangleShaders triShaders;

		const string baseEffectPath = "/fx/compositing/effects/";

		[ShaderDescriptor(baseEffectPath + "/Premultiply.fx", "PS", ShaderByteCodeType.PixelShader)]
		[ShaderBoolMacro("USE_MASK", ShaderBoolMacro.Mode.ZeroOne)]
		private PixelShaderResource[] ps;

		/// <summary>
		/// Only the mask macro varies, so the array is read as two entries: false picks 0 and true
		/// picks 1.
		/// </summary>
		public PipelineState GetPipelineState(bool useMask) {
			int index = 0;

			if (useMask) index++;
			return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps[index]);
		}
		
		public PremultiplyShaders(Direct3D11GraphicsDevice graphicsDevice) {
			this.graphicsDevice = graphicsDevice;
			
			triShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FullScreenTriangleShaders>(SchaderCollectionStorage.Default);
		}

		#region IDisposable Members

		public void Dispose() {
			
			graphicsDevice.ShaderCollectionFactory.Release(triShaders);
			SeldaVik.Core.Utilities.SafeDisposeAll(ps);
			
		}
		#endregion
	}

}
