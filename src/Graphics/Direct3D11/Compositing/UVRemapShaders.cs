/*
 * Pairs the UVRemap pixel shader with the position-only full-screen-triangle vertex shader. That
 * collection is borrowed from the device's factory for the object's lifetime and released on
 * Dispose along with the pixel shader.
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
	[ShaderCollection("UV Remap", SchaderCollectionStorage.PreferIsolated)]
	[ComVisible(false)]
	public sealed class  UVRemapShaders : IDisposable {
		Direct3D11GraphicsDevice graphicsDevice;
		FullScreenTriangleShaders triShaders;

		const string baseEffectPath = "/fx/compositing/effects/";

		[ShaderDescriptor(baseEffectPath + "/UVRemap.fx", "PS", ShaderByteCodeType.PixelShader)]
		private PixelShaderResource ps;

		public PipelineState GetPipelineState() {
			// Unlike the other compositing shader collections here, this uses the vertex shader
			// without a UV output, so the pixel shader gets no interpolated texture coordinate
			// from it.
			return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position, ps);
		}
		
		public UVRemapShaders(Direct3D11GraphicsDevice graphicsDevice) {
			this.graphicsDevice = graphicsDevice;
			
			triShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FullScreenTriangleShaders>(SchaderCollectionStorage.Default);
		}

		#region IDisposable Members

		public void Dispose() {
			
			graphicsDevice.ShaderCollectionFactory.Release(triShaders);
			SeldaVik.Core.Utilities.SafeDispose(ref ps);
			
		}
		#endregion
	}

}
