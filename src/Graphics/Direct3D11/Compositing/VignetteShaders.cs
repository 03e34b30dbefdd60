/*
 * Provides the Vignette pixel shader as a plain build and one compiled with USE_MASK set to 1,
 * each returned paired with the shared position-and-UV full-screen-triangle vertex shader. The
 * constructor obtains the vertex-shader collection from the device's factory, and Dispose releases
 * it and disposes both pixel shaders.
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
	[ShaderCollection("Vignette", SchaderCollectionStorage.PreferIsolated)]
	[ComVisible(false)]
	public sealed class  VignetteShaders : IDisposable {
		Direct3D11GraphicsDevice graphicsDevice;
		FullScreenTriangleShaders triShaders;

		const string baseEffectPath = "/fx/compositing/effects/";

		[ShaderDescriptor(baseEffectPath + "/Vignette.fx", "PS", ShaderByteCodeType.PixelShader)]
		private PixelShaderResource ps;

		/// <summary>
		/// Same file and entry point as ps; the macro alone makes this the masked build.
		/// </summary>
		[ShaderDescriptor(baseEffectPath + "/Vignette.fx", "PS", ShaderByteCodeType.PixelShader)]
		[ShaderMacro("USE_MASK", "1")]
		private PixelShaderResource ps_mask;

		public PipelineState GetPipelineState() {
			return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps);
		}

		public PipelineState GetPipelineStateMask() {
			return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps_mask);
		}

		public VignetteShaders(Direct3D11GraphicsDevice graphicsDevice) {
			this.graphicsDevice = graphicsDevice;
			
			triShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FullScreenTriangleShaders>(SchaderCollectionStorage.Default);
		}

		#region IDisposable Members

		public void Dispose() {

			graphicsDevice.ShaderCollectionFactory.Release(triShaders);
			SeldaVik.Core.Utilities.SafeDispose(ref ps);
			SeldaVik.Core.Utilities.SafeDispose(ref ps_mask);
			
		}
		#endregion
	}

}
