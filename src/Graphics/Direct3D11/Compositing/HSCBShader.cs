/*
 * Holds one pixel shader from HSCB.fx in two builds, plain and compiled with USE_MASK set to 1.
 * Either build is paired with the shared full-screen-triangle vertex shader, which the constructor
 * takes from the device's collection factory. Dispose returns that collection to the factory and
 * disposes both pixel shaders.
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
	[ShaderCollection("HSCB", SchaderCollectionStorage.PreferIsolated)]
	[ComVisible(false)]
	public sealed class  HSCBShader : IDisposable {
		#region ConstantBuffer
		#pragma warning disable 169,649
		/// <summary>
		/// Four 32-bit floats make 16 bytes, exactly one constant-buffer register. The field order
		/// sets each value's byte offset (hueShift at 0, saturation at 12), so it has to match the
		/// layout the shader declares.
		/// </summary>
		public struct cbuffer {
			public float hueShift;
			public float brightness;
			public float contrast;
			public float saturation;
		}
		#pragma warning restore 169,649
		#endregion
		Direct3D11GraphicsDevice graphicsDevice;
		FullScreenTriangleShaders triShaders;

		const string baseEffectPath = "/fx/compositing/effects/";

		[ShaderDescriptor(baseEffectPath + "/HSCB.fx", "PS", ShaderByteCodeType.PixelShader)]
		private PixelShaderResource ps;

		[ShaderDescriptor(baseEffectPath + "/HSCB.fx", "PS", ShaderByteCodeType.PixelShader)]
		[ShaderMacro("USE_MASK", "1")]
		private PixelShaderResource ps_mask;

		public PipelineState GetPipelineState() {
			return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps);
		}

		public PipelineState GetPipelineStateMask() {
			return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps_mask);
		}

		public HSCBShader(Direct3D11GraphicsDevice graphicsDevice) {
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
