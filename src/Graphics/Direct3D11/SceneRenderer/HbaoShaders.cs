/*
 * Gathers every shader used by the HBAO ambient occlusion effect. Pixel shader passes (depth
 * linearization with or without MSAA resolve, depth downsampling, and AO compositing) are returned
 * as pipeline states paired with the shared full-screen triangle vertex shader. Compute passes
 * (horizontal and vertical HBAO, and blur passes) are returned as resources picked from arrays
 * compiled per STEP_SIZE or KERNEL_RADIUS value. The constructor must run first to obtain the
 * triangle shaders that the pipeline-state getters use. Dispose releases them and disposes every
 * other shader.
 */
#pragma warning disable 1591

using System;
using System.Runtime.InteropServices;
using SeldaVik.Core.Graphics;
using SeldaVik.Core;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
	/// <summary>
	/// Collection of all shaders required for HBAO
	/// </summary>
	[ShaderCollection("Post : HBAO", SchaderCollectionStorage.PreferShared), ComVisible(false)]
	public class HbaoShaders :
		IDisposable
	{
		/// <summary>
		/// The values run from 1 to 8 with no zero, so getters subtract 1 to reach a zero-based
		/// array slot.
		/// </summary>
		public enum StepSize
		{
			One = 1,
			Two = 2,
			Three = 3,
			Four = 4,
			Five = 5,
			Six = 6,
			Seven = 7,
			Eight = 8
		}
		/// <summary>
		/// Only even radii from 0 to 16 are listed, nine values, so getters halve the value to
		/// reach a zero-based array slot.
		/// </summary>
		public enum KernelRadius
		{
			Zero = 0,
			Two = 2,
			Four = 4,
			Six = 6,
			Eight = 8,
			Ten = 10,
			Twelve = 12,
			Fourteen = 14,
			Sixteen = 16,
		}
		const string baseEffectPath = "/fx/scene/postprocessing/hbao";
		Direct3D11GraphicsDevice graphicsDevice;

		FullScreenTriangleShaders triShaders;


		[ShaderDescriptor("/fx/scene/postprocessing/hbao/LinearizeDepthNoMSAA_PS.hlsl", "LinearizeDepthNoMSAA_PS11", ShaderByteCodeType.PixelShader )]
		protected PixelShaderResource ps_lineardepth_nomsaa;

		[ShaderDescriptor("/fx/scene/postprocessing/hbao/ResolveAndLinearizeDepthMSAA_PS.hlsl", "ResolveAndLinearizeDepthMSAA_PS11", ShaderByteCodeType.PixelShader)]
		protected PixelShaderResource ps_resolve_lineardepth_msaa;

		[ShaderDescriptor("/fx/scene/postprocessing/hbao/DownsampleDepth_PS.hlsl", "DownsampleDepth_PS11", ShaderByteCodeType.PixelShader)]
		protected PixelShaderResource ps_downsampledepth;

		[ShaderDescriptor("/fx/scene/postprocessing/hbao/MultiplyAO.fx", "PS", ShaderByteCodeType.PixelShader)]
		protected PixelShaderResource ps_blurcomposite;

		[ShaderDescriptor("/fx/scene/postprocessing/hbao/MultiplyAO.fx", "PS_Factor", ShaderByteCodeType.PixelShader)]
		protected PixelShaderResource ps_blurcomposite_factor;


		[ShaderDescriptor(baseEffectPath + "/HBAO_CS.hlsl", "HBAOX_CS11", ShaderByteCodeType.ComputeShader)]
		[ShaderEnumMacroRange("STEP_SIZE", typeof(StepSize))]
		protected ComputeShaderResource[] cs_hbaox;

		[ShaderDescriptor(baseEffectPath + "/HBAO_CS.hlsl", "HBAOY_CS11", ShaderByteCodeType.ComputeShader)]
		[ShaderEnumMacroRange("STEP_SIZE", typeof(StepSize))]
		protected ComputeShaderResource[] cs_hbaoy;

		/// <summary>
		/// This differs from cs_blurXFullRes only by HALF_RES_AO=1 and the upsample entry point,
		/// and GetBlurXCompute_Upsample returns it.
		/// </summary>
		[ShaderDescriptor(baseEffectPath + "/BlurX_CS.hlsl", "UpsampleAndBlurX_CS11", ShaderByteCodeType.ComputeShader)]
		[ShaderMacro("HALF_RES_AO", "1")]
		[ShaderEnumMacroRange("KERNEL_RADIUS", typeof(KernelRadius))]
		protected ComputeShaderResource[] cs_blurXHalfRes;

		[ShaderDescriptor(baseEffectPath + "/BlurX_CS.hlsl", "BlurX_CS11", ShaderByteCodeType.ComputeShader)]
		[ShaderMacro("HALF_RES_AO", "0")]
		[ShaderEnumMacroRange("KERNEL_RADIUS", typeof(KernelRadius))]
		protected ComputeShaderResource[] cs_blurXFullRes;

		[ShaderDescriptor(baseEffectPath + "/BlurY_CS.hlsl", "BlurY_CS11", ShaderByteCodeType.ComputeShader)]
		[ShaderMacro("HALF_RES_AO", "0")]
		[ShaderEnumMacroRange("KERNEL_RADIUS", typeof(KernelRadius))]
		protected ComputeShaderResource[] cs_blurYFullRes;


		// 
		// PixerShaders
		// 
		public PipelineState GetLinearDepthPipelineState()
		{
			return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV,ps_lineardepth_nomsaa);
		}

		public PipelineState GetLinearDepthPipelineStateMsaa()
		{
			return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV,ps_resolve_lineardepth_msaa);
		}

		public PipelineState GetDownsampleDepthPipelineState()
		{
			return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV,ps_downsampledepth);
		}

		public PipelineState GetCompositePipelineState()
		{
			return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV,ps_blurcomposite);
		}

		public PipelineState GetCompositeFactorPipelineState()
		{
			return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV,ps_blurcomposite_factor);
		}

		// 
		//  Compute Shaders
		// 
		public ComputeShaderResource GetHBAOXCompute(StepSize stepSize)
		{
			// StepSize maps to index n - 1, so One gives 0 and Eight gives 7. For example, Four
			// gives 3.
			int n = (int)stepSize;
			return cs_hbaox[n - 1];
		}

		public ComputeShaderResource GetHBAOYCompute(StepSize stepSize)
		{
			int n = (int)stepSize;
			return cs_hbaoy[n - 1];
		}

		public ComputeShaderResource GetBlurXCompute(KernelRadius kernelRadius)
		{
			int n = (int)kernelRadius;
			// The radius is halved by integer division, so Zero gives 0, Ten gives 5 and Sixteen
			// gives 8. An odd value cast to the enum, such as 3, rounds down to the same slot as
			// Two.
			return cs_blurXFullRes[n / 2];
		}
		
		public ComputeShaderResource GetBlurXCompute_Upsample(KernelRadius kernelRadius)
		{
			int n = (int)kernelRadius;
			// The same halving applies here, but on the half-resolution array built with
			// HALF_RES_AO=1.
			return cs_blurXHalfRes[n / 2];
		}

		public ComputeShaderResource GetBlurYCompute(KernelRadius kernelRadius)
		{
			int n = (int)kernelRadius;
			return cs_blurYFullRes[n / 2];
		}

		public HbaoShaders(Direct3D11GraphicsDevice graphicsDevice)
		{
			this.graphicsDevice = graphicsDevice;
			triShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FullScreenTriangleShaders>(SchaderCollectionStorage.Default);
		}

		public void Dispose()
		{
			// The shared triangle collection goes back to the factory that created it, and the
			// shaders owned by this class are disposed after it.
			graphicsDevice.ShaderCollectionFactory.Release(triShaders);

			Utilities.SafeDispose(ref this.ps_lineardepth_nomsaa);
			Utilities.SafeDispose(ref this.ps_resolve_lineardepth_msaa);
			Utilities.SafeDispose(ref this.ps_downsampledepth);
			Utilities.SafeDispose(ref this.ps_blurcomposite);
			Utilities.SafeDispose(ref this.ps_blurcomposite_factor);

			Utilities.SafeDisposeAll(this.cs_hbaox);
			Utilities.SafeDisposeAll(this.cs_hbaoy);

			Utilities.SafeDisposeAll(this.cs_blurXHalfRes);
			Utilities.SafeDisposeAll(this.cs_blurXFullRes);
			Utilities.SafeDisposeAll(this.cs_blurYFullRes);


		}

	}
}
