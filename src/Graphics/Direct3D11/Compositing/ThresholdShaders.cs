/*
 * Compiles the threshold pixel shader for every pairing of reference channel and threshold mode
 * into one flat array. It returns the requested pairing joined to the shared full-screen-triangle
 * vertex shader from the device's collection factory.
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

	[ShaderCollection("Threshold", SchaderCollectionStorage.PreferIsolated)]
	[ComVisible(false)]
	public sealed class  ThresholdShaders : IDisposable {
		const int ReferenceModeCount = 5;
		/// <summary>
		/// Must equal the number of ThresholdMode members, since it is the stride between reference
		/// channels in the array.
		/// </summary>
		const int ThresholdModeCount = 4;
		
		public enum ReferenceChannel{
			Luminance = 0,
			Alpha = 1,
			Red = 2,
			Green = 3,
			Blue = 4
		}
		public enum ThresholdMode {
			GreaterBinary,
			LowerBinary,
			GreaterSelf,
			LowerSelf
		}
		
		Direct3D11GraphicsDevice graphicsDevice;
		FullScreenTriangleShaders triShaders;

		const string baseEffectPath = "/fx/compositing/effects/";

		[ShaderDescriptor(baseEffectPath + "/Threshold.fx", "PS_MultiChannel", ShaderByteCodeType.PixelShader)]
		[ShaderEnumMacroRange("REFERENCE_MODE", typeof(ReferenceChannel))]
		[ShaderEnumMacroRange ("THRESHOLD_MODE", typeof(ThresholdMode))]
		private PixelShaderResource[] pixelShaders_allchannels;

		public ThresholdShaders(Direct3D11GraphicsDevice graphicsDevice) {
			this.graphicsDevice = graphicsDevice;
			this.triShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FullScreenTriangleShaders>(SchaderCollectionStorage.Default);
		}

		public PipelineState GetPipelineState(ReferenceChannel referenceMode, ThresholdMode thresholdMode) {
			// Row-major with threshold mode varying fastest: Red (2) with LowerSelf (3) gives 2 *
			// 4 + 3 = 11, out of 5 * 4 = 20 entries.
			int index = (int)referenceMode * ThresholdModeCount + (int)thresholdMode;
			return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, pixelShaders_allchannels[index]);
		}
		#region IDisposable Members

		public void Dispose() {
			graphicsDevice.ShaderCollectionFactory.Release(triShaders);
			SeldaVik.Core.Utilities.SafeDisposeAll(pixelShaders_allchannels);
		}
		#endregion
	}

}
