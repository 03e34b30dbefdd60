/*
 * Stores the normalize pixel shader built for each mode, with and without the mask, and selects
 * one per call. The selected shader is paired with the shared position-and-UV full-screen-triangle
 * vertex shader, which the constructor obtains from the device's collection factory.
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
	[ShaderCollection("Normalize", SchaderCollectionStorage.PreferIsolated)]
	[ComVisible(false)]
	public sealed class  NormalizeShaders : IDisposable {
		/// <summary>
		/// These values are used as the pair number in the shader array, so they must stay 0 and 1.
		/// </summary>
		public enum Mode{
			Rgb=0,
			Rgba=1
		}
		Direct3D11GraphicsDevice graphicsDevice;
		FullScreenTriangleShaders triShaders;

		const string baseEffectPath = "/fx/compositing/effects/";

		[ShaderDescriptor(baseEffectPath + "/Normalize.fx", "PS", ShaderByteCodeType.PixelShader)]
		[ShaderEnumMacroRange("NORMALIZE_MODE", typeof(Mode))]
		[ShaderBoolMacro("USE_MASK", ShaderBoolMacro.Mode.ZeroOne)]
		private PixelShaderResource[] ps;

		/// <summary>
		/// Each mode owns two adjacent entries, unmasked then masked: Rgba with a mask maps to 1 *
		/// 2 + 1 = 3.
		/// </summary>
		public PipelineState GetPipelineState(Mode mode, bool useMask) {
			int index = (int)mode * 2;

			if (useMask) index++;
			return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps[index]);
		}
		
		public NormalizeShaders(Direct3D11GraphicsDevice graphicsDevice) {
			this.graphicsDevice = graphicsDevice;
			
			triShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FullScreenTriangleShaders>(SchaderCollectionStorage.Default);
		}

		#region IDisposable Members

		public void Dispose() {
			
			SeldaVik.Core.Utilities.SafeDisposeAll(ps);
			graphicsDevice.ShaderCollectionFactory.Release(triShaders);
			
		}
		#endregion
	}

}
