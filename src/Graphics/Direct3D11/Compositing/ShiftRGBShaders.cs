/*
 * Offers the ShiftRgb pixel shader for each ShiftRGBControlMode value, in a plain array and a
 * second array compiled with USE_MASK set to 1. The chosen entry is paired with the shared
 * full-screen-triangle vertex shader. The constructor borrows that vertex-shader collection from
 * the device's factory, and Dispose returns it and disposes both arrays.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using SharpDX;
using SeldaVik.Core.Graphics;
using SharpDX.Direct3D;
using SharpDX.DXGI;
using SeldaVik.Core;

namespace SeldaVik.Graphics.Direct3D11.Compositing
{
	[ShaderCollection("Shift RGB", SchaderCollectionStorage.PreferIsolated)]
	[ComVisible(false)]
	public sealed class ShiftRGBShaders : IDisposable
	{
		private Direct3D11GraphicsDevice graphicsDevice;
		private FullScreenTriangleShaders triShaders;
		
		const string baseEffectPath = "/fx/compositing/effects/";

		[ShaderDescriptor(baseEffectPath + "/ShiftRgb.fx","PS", ShaderByteCodeType.PixelShader)]
		[ShaderEnumMacroRange("CONTROL_TEXTURE_MODE",typeof(ShiftRGBControlMode))]
		private PixelShaderResource[] ps;
		/// <summary>
		/// Same entry point as ps; the fixed USE_MASK macro is what separates the two arrays, and
		/// both are indexed the same way.
		/// </summary>
		[ShaderDescriptor(baseEffectPath + "/ShiftRgb.fx", "PS", ShaderByteCodeType.PixelShader)]
        [ShaderMacro("USE_MASK", "1")]
		[ShaderEnumMacroRange("CONTROL_TEXTURE_MODE", typeof(ShiftRGBControlMode))]
		private PixelShaderResource[] ps_mask;


		/// <summary>
		/// The enum value is used directly as the index, so each control mode's numeric value is
		/// its position in the array.
		/// </summary>
		public PipelineState GetPipelineState(ShiftRGBControlMode controlMode)
		{
			return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps[(int)controlMode]);
		}

		public PipelineState GetPipelineStateMask(ShiftRGBControlMode controlMode) {
			return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps_mask[(int)controlMode]);
		}

		public ShiftRGBShaders(Direct3D11GraphicsDevice graphicsDevice)
		{
			this.graphicsDevice = graphicsDevice;
			
			triShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FullScreenTriangleShaders>(SchaderCollectionStorage.Default);
		}
			
		#region IDisposable Members
		public void Dispose()
		{
			graphicsDevice.ShaderCollectionFactory.Release(triShaders);
			SeldaVik.Core.Utilities.SafeDisposeAll(ps);
			SeldaVik.Core.Utilities.SafeDisposeAll(ps_mask);
		}
		#endregion
	}
}
