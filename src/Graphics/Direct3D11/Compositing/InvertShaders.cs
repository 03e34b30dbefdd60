/*
 * Keeps the invert pixel shader compiled for every mode and mask combination in one array. It
 * picks the entry matching a request and pairs it with the shared full-screen-triangle vertex
 * shader from the device's factory.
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
	[ShaderCollection("Invert", SchaderCollectionStorage.PreferIsolated)]
	[ComVisible(false)]
	public sealed class  InvertShaders : IDisposable {
		/// <summary>
		/// The numeric values double as array positions, so reordering or renumbering them changes
		/// which shader is chosen.
		/// </summary>
		public enum Mode{
			Rgb=0,
			Alpha=1,
			RgbAndAlpha=2
		}
		Direct3D11GraphicsDevice graphicsDevice;
		FullScreenTriangleShaders triShaders;

		const string baseEffectPath = "/fx/compositing/effects/";

		[ShaderDescriptor(baseEffectPath + "/Invert.fx", "PS", ShaderByteCodeType.PixelShader)]
		[ShaderEnumMacroRange("INVERT_MODE", typeof(Mode))]
		[ShaderBoolMacro("USE_MASK", ShaderBoolMacro.Mode.ZeroOne)]
		private PixelShaderResource[] ps;

		/// <summary>
		/// Entries are read as pairs per mode, unmasked first: Alpha with a mask gives 1 * 2 + 1 =
		/// 3, and RgbAndAlpha without one gives 4.
		/// </summary>
		public PipelineState GetPipelineState(Mode mode, bool useMask) {
			int index = (int)mode * 2;

			if (useMask) index++;
			return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps[index]);
		}
		
		public InvertShaders(Direct3D11GraphicsDevice graphicsDevice) {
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
