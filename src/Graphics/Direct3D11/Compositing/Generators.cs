/*
 * Defines two shader collections for procedural texture generators. Each collection gets the
 * shared full-screen-triangle vertex shader from the device's collection factory and pairs it with
 * pixel shaders that are loaded from effect files through ShaderDescriptor attributes. The
 * GetPipelineState methods create a new vertex and pixel pipeline state each time they are called.
 * Dispose releases the shared vertex shader collection back to the factory and disposes only the
 * pixel shaders that the collection owns.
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
	/// <summary>
	/// Procedural checkerboard generator, loaded from the generators folder rather than the effects
	/// folder.
	/// </summary>
	[ShaderCollection("Checkerboard", SchaderCollectionStorage.PreferIsolated)]
	[ComVisible(false)]
	public sealed class CheckerBoardShaders : IDisposable {
		Direct3D11GraphicsDevice graphicsDevice;
		FullScreenTriangleShaders triShaders;

		const string baseEffectPath = "/fx/compositing/generators/";

		/// <summary>
		/// This field is filled from the attribute by the collection factory, not by the
		/// constructor.
		/// </summary>
		[ShaderDescriptor(baseEffectPath + "/Checkerboard.fx", "PS", ShaderByteCodeType.PixelShader)]
		private PixelShaderResource ps;
		
		public CheckerBoardShaders(Direct3D11GraphicsDevice graphicsDevice) {
			this.graphicsDevice = graphicsDevice;
			// The vertex shaders are requested with default storage, unlike the isolated storage
			// that is preferred for this collection.
			this.triShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FullScreenTriangleShaders>(SchaderCollectionStorage.Default);
		}

		public PipelineState GetPipelineState() {
			return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps);
		}

		#region IDisposable Members

		/// <summary>
		/// The vertex shader collection is handed back to the factory with Release instead of being
		/// disposed, because it is shared.
		/// </summary>
		public void Dispose() {
			graphicsDevice.ShaderCollectionFactory.Release(triShaders);
			SeldaVik.Core.Utilities.SafeDispose(ref ps);
		}

		#endregion
	}

	/// <summary>
	/// Noise texture generator with a standard and a ridged variant from the same effect file.
	/// </summary>
	[ShaderCollection("fbm texture", SchaderCollectionStorage.PreferIsolated)]
	[ComVisible(false)]
	public sealed class iQNoiseShaders : IDisposable {
		Direct3D11GraphicsDevice graphicsDevice;
		FullScreenTriangleShaders triShaders;

		const string baseEffectPath = "/fx/compositing/generators/";

		[ShaderDescriptor(baseEffectPath + "/iQNoise.fx", "PS", ShaderByteCodeType.PixelShader)]
		private PixelShaderResource ps;

		/// <summary>
		/// This second entry point in the same effect file gives the ridged variant.
		/// </summary>
		[ShaderDescriptor(baseEffectPath + "/iQNoise.fx", "PS_Ridge", ShaderByteCodeType.PixelShader)]
		private PixelShaderResource ps_ridge;

		public PipelineState GetPipelineState() {
			return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps);
		}

		/// <summary>
		/// Uses the PS_Ridge entry point; other settings match GetPipelineState.
		/// </summary>
		public PipelineState GetPipelineStateRidge() {
			return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps_ridge);
		}

		public iQNoiseShaders(Direct3D11GraphicsDevice graphicsDevice) {
			this.graphicsDevice = graphicsDevice;
			
			triShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FullScreenTriangleShaders>(SchaderCollectionStorage.Default);
		}

		#region IDisposable Members

		/// <summary>
		/// This follows the same order as for the checkerboard: first the shared collection is
		/// released, then both pixel shaders are disposed.
		/// </summary>
		public void Dispose() {

			graphicsDevice.ShaderCollectionFactory.Release(triShaders);
			SeldaVik.Core.Utilities.SafeDispose(ref ps);
			SeldaVik.Core.Utilities.SafeDispose(ref ps_ridge);
			
		}
		#endregion
	}
}
