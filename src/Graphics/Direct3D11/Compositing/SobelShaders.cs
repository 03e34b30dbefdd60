/*
 * Holds three Sobel pixel-shader entry points: one reading a control texture, one for alpha and
 * one for luminance, each built without and with USE_MASK. Each entry point has a getter that
 * picks the build from its flag. The getter pairs that build with the shared full-screen-triangle
 * vertex shader, which the constructor takes from the device's collection factory. Dispose
 * releases that collection and disposes all three arrays.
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
	[ShaderCollection("Sobel", SchaderCollectionStorage.PreferIsolated)]
	[ComVisible(false)]
	public sealed class  SobelShaders : IDisposable {
		Direct3D11GraphicsDevice graphicsDevice;
		FullScreenTriangleShaders triShaders;

		const string baseEffectPath = "/fx/compositing/effects/";

		/// <summary>
		/// Each array is read as two entries: index 0 is the unmasked build and 1 the masked one.
		/// </summary>
		[ShaderDescriptor(baseEffectPath + "/Sobel.fx", "PS_ControlTexture", ShaderByteCodeType.PixelShader)]
		[ShaderBoolMacro("USE_MASK", ShaderBoolMacro.Mode.ZeroOne)]
		private PixelShaderResource[] ps_controlTexture;

		/// <summary>
		/// The field is named ps_setalpha but loads entry point PS_SelfAlpha and is served by
		/// GetPipelineStateAlpha.
		/// </summary>
		[ShaderDescriptor(baseEffectPath + "/Sobel.fx", "PS_SelfAlpha", ShaderByteCodeType.PixelShader)]
		[ShaderBoolMacro("USE_MASK", ShaderBoolMacro.Mode.ZeroOne)]
		private PixelShaderResource[] ps_setalpha;

		[ShaderDescriptor(baseEffectPath + "/Sobel.fx", "PS_SelfLuminance", ShaderByteCodeType.PixelShader)]
		[ShaderBoolMacro("USE_MASK", ShaderBoolMacro.Mode.ZeroOne)]
		private PixelShaderResource[] ps_selfluminance;

		public PipelineState GetPipelineStateLuminance(bool useMask) {
			int index = (useMask==false ? 0:1);
			return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps_selfluminance[index]);
		}

		public PipelineState GetPipelineStateAlpha(bool useMask) {
			int index = (useMask==false ? 0:1);
			return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps_setalpha[index]);
		}

		public PipelineState GetPipelineStateControlTexture(bool useMask) {
			int index = (useMask==false ? 0:1);
			return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps_controlTexture[index]);
		}
		
		public SobelShaders(Direct3D11GraphicsDevice graphicsDevice) {
			this.graphicsDevice = graphicsDevice;
			
			triShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FullScreenTriangleShaders>(SchaderCollectionStorage.Default);
		}

		#region IDisposable Members

		public void Dispose() {

			graphicsDevice.ShaderCollectionFactory.Release(triShaders);
			SeldaVik.Core.Utilities.SafeDisposeAll(ps_controlTexture);
			SeldaVik.Core.Utilities.SafeDisposeAll(ps_setalpha);
			SeldaVik.Core.Utilities.SafeDisposeAll(ps_selfluminance);
			
		}
		#endregion
	}

}
