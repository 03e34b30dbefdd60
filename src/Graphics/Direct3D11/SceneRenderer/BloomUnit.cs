/*
 * Applies a bloom effect. Each Apply renders a bright pass of the input into a mip-chained render
 * target borrowed from the device resource cache. That pass can be gated by stencil and the HDR
 * luminance map, and can have emissive added. The bright image is then blurred, either by building
 * its mip chain or by a tent down/up-sample cascade, and composited into the output frame buffer.
 * Properties drives every choice, and the Settings constant buffer is rewritten before each pass
 * that needs new values. The borrowed target is unlocked at the end of Apply. The constant buffer
 * and shader collections made in the constructor live until Dispose.
 */
using System;

using SeldaVik.Core;
using SeldaVik.Core.Graphics;

using SharpDX;
using SharpDX.DXGI;
using SharpDX.Direct3D11;
using SharpDX.Direct3D;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer {
	/// <summary>
	/// Applies bloom effect onto the scene
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class BloomUnit : IScenePostProcessorUnit, IDisposable {
		Direct3D11GraphicsDevice graphicsDevice;
		DynamicConstantBuffer constantBuffer;
		StencilTestStates stencilStates;
		BloomShaders shaders;
		BlitShaders blitShaders;
		ScenePostProcessorUnitDescriptor descriptor;

		RenderState additive;

		public BloomUnit(Direct3D11GraphicsDevice graphicsDevice) {
			if (graphicsDevice == null) {
				throw new ArgumentNullException("graphicsDevice");
			}
			this.graphicsDevice = graphicsDevice;

			// Sized for Settings. Apply binds it to pixel slot 0 and rewrites it before passes
			// that need new values.
			constantBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Settings>();

			shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection(
				() => new BloomShaders(graphicsDevice),
				SchaderCollectionStorage.Default
			);
			blitShaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection(
				() => new BlitShaders(this.graphicsDevice),
				SchaderCollectionStorage.Default
			);

			descriptor = new ScenePostProcessorUnitDescriptor();
			EffectProperties = new Properties();

			// Kind decides this unit's slot when the post-processor context orders units by kind.
			descriptor.Kind = ScenePostProcessorKind.Bloom;
			// Additive blend state used by the tent up-sample loop, so each finer mip accumulates
			// the coarser result.
			additive = this.graphicsDevice.RenderStates.Combined.GetState(RenderStatePreset.AddAll);

			stencilStates = new StencilTestStates(graphicsDevice);
		}

		public ScenePostProcessorUnitDescriptor Descriptor { get{ return descriptor; } }
		public Properties EffectProperties { get; private set; }

		public enum BloomMode {
			Simple,
			GaussianSeparable, //gaussian blur implementation is not supported yet
			Tent
		}
		/// <summary>
		/// Binary and Over each pick one pipeline state from a pair. None skips the bright pass, so
		/// the bright buffer stays black except for any emissive added.
		/// </summary>
		public enum BrightPassMode {
			Binary,
			Over,
			None
		}
		/// <summary>
		/// Read on every Apply, so changes take effect on the next call without rebuilding
		/// anything. LevelCount also caps the MipLevels value written to the constant buffer in
		/// every mode.
		/// </summary>
		public class Properties {
			/// <summary>
			/// Used when BloomMode is Tent mode
			/// </summary>
			public int LevelCount;
			/// <summary>
			/// Used when BloomMode is Tent mode
			/// </summary>
			public float LerpValue;
			public float Strength;
			public float MinimumBrightness;
			public float BlurWidth;

			public BloomMode BlurMode;
			public BrightPassMode BrightPassMode;
			public bool AddEmissive;
		}

		/// <summary>
		/// Copied as a whole into the dynamic constant buffer. InvTargetSize is the reciprocal of
		/// the pixel size of the texture being sampled; e.g. 1920x1080 gives about (0.00052,
		/// 0.00093).
		/// </summary>
		struct Settings {
			public Vector2 InvTargetSize;
			public float LerpValue;
			public float Strength;
			public float MinimumBrightness;
			public float BlurWidth;
			public int MipLevels;
		}

		public string Name { get { return "Bloom"; } }
		public void Apply(IScenePostProcessorContext processorContext, Texture2dReadView input, FrameBufferView outputFrameBuffer) {
			var graphicsContext = processorContext.GraphicsContext;
			
			//bind shared resources
			graphicsContext.AttachNullLayout(PrimitiveTopology.TriangleList);
			// The constant buffer and the linear-clamp sampler (both slot 0) stay bound for every
			// pass below.
			graphicsContext.ResourceBindings.AttachConstantBuffer(constantBuffer, 0, ResourceBindingStageFlags.Pixel);
			graphicsContext.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearClamp), 0, ResourceBindingStageFlags.Pixel);
			var cache = graphicsDevice.ResourceCache;

			//create mip chainable texture
			var targetTextureDesc = new RenderTargetDesc()
			{
				Format = input.Format,
				MipChain = true,
				Size = input.Size,
				IsComputeVisible = false,
				MipChainSliceAccess = EffectProperties.BlurMode != BloomMode.Simple
			};
			// A mip chain is requested in every mode. Per-mip slice access is requested only
			// outside Simple mode, because only the tent loops render into and read from
			// individual mips. Must be paired with the Unlock at the end of Apply.
			var brightBuffer = cache.LockRenderTarget(targetTextureDesc);
				
			//update constant buffer
			var config = new Settings()
			{
				BlurWidth = EffectProperties.BlurWidth,
				InvTargetSize = new Vector2(1f / input.Size.Width, 1f / input.Size.Height),
				LerpValue = EffectProperties.LerpValue,
				MinimumBrightness = EffectProperties.MinimumBrightness,
				MipLevels = Math.Min(EffectProperties.LevelCount, brightBuffer.Resource.RenderView.ParentTexture.Description.MipLevels),
				Strength = EffectProperties.Strength
			};
			// MipLevels is the smaller of LevelCount and the target's real mip count; e.g.
			// LevelCount 5 on an 11-level texture writes 5.
			graphicsContext.WriteConstantBuffer(constantBuffer, ref config);
			// Cleared to black so that None mode, or pixels masked out by the stencil test,
			// contribute nothing to the blur.
			graphicsContext.ClearRenderTarget(brightBuffer.Resource.RenderView, Color4.Black);
			//run shader for computing bright values
			graphicsContext.PushFrameBuffer(FrameBufferView.FromDepthAndRenderViews(processorContext.ReadOnlyDepthTextureView,new Texture2dRenderView[]{ brightBuffer.Resource.RenderView}));

			// The frame buffer pushed above pairs the scene's read-only depth view with the bright
			// target, so the GlowPassEnabled state can test scene stencil while writing. The
			// luminance-map variants are used only when an earlier unit registered the HDR
			// luminance map; otherwise the plain variants are used.
			if (EffectProperties.BrightPassMode != BrightPassMode.None) {
				//grab hdr luminance from post processor context, if available
				if (processorContext.IsSharedResourceAvailable(ScenePostProcessorSharedResourceKind.HdrLuminanceMap)) {
					var hdrLuminanceMapView = processorContext.GetSharedResource(ScenePostProcessorSharedResourceKind.HdrLuminanceMap);
					// The luminance map goes to pixel slot 3 and is detached after the pass either
					// way.
					graphicsContext.ResourceBindings.AttachTextureReadView(hdrLuminanceMapView, 3, ResourceBindingStageFlags.Pixel);
					if (EffectProperties.BrightPassMode == BrightPassMode.Binary) {
						graphicsContext.SetPipelineState(shaders.GetPipelineState_BrightPass_Map_Stencil());
					}
					else {
						graphicsContext.SetPipelineState(shaders.GetPipelineState_BrightPass_Map_Stencil_Over());
					}
				}
				else {
					if (EffectProperties.BrightPassMode == BrightPassMode.Binary) {
						graphicsContext.SetPipelineState(shaders.GetPipelineState_BrightPass_Stencil());
					}
					else {
						graphicsContext.SetPipelineState(shaders.GetPipelineState_BrightPass_Stencil_Over());
					}
				}

				// Input at slot 0 and the scene stencil texture at slot 2 feed the bright-pass
				// draw.
				graphicsContext.ResourceBindings.AttachTextureReadView(input, 0, ResourceBindingStageFlags.Pixel);
				graphicsContext.ResourceBindings.AttachTextureReadView(processorContext.StencilTexture, 2, ResourceBindingStageFlags.Pixel);
				graphicsContext.PushState(stencilStates.GlowPassEnabled);
				// A three-vertex draw with a null input layout; every full-target pass here uses
				// the same call.
				graphicsContext.DrawPoints(3, 0);
				graphicsContext.PopState();
			}

			// Slots 2 and 3 are cleared whether or not the bright pass bound them, so the stencil
			// and luminance views don't stay bound into later passes.
			graphicsContext.ResourceBindings.DetachResourceReadView(2, ResourceBindingStageFlags.Pixel);
			graphicsContext.ResourceBindings.DetachResourceReadView(3, ResourceBindingStageFlags.Pixel);

			// Emissive is added on top of the bright values with additive blending, so it blooms
			// even when BrightPassMode is None. It takes slot 0 from the input, which is why the
			// input is rebound below.
			if (EffectProperties.AddEmissive && processorContext.EmissiveTexture != null) {
				graphicsContext.ResourceBindings.AttachTextureReadView(processorContext.EmissiveTexture, 0, ResourceBindingStageFlags.Pixel);
				graphicsContext.PushState(graphicsDevice.RenderStates.Combined.GetState(RenderStatePreset.AddAll));
				graphicsContext.SetPipelineState(blitShaders.BlitTexture());
				graphicsContext.DrawPoints(3, 0);
				graphicsContext.PopState();
			}

			graphicsContext.PopFrameBuffer();
			// Restores the input at slot 0. The tent branch never rebinds it, so its composite
			// draw sees this binding.
			graphicsContext.ResourceBindings.AttachTextureReadView(input, 0, ResourceBindingStageFlags.Pixel);

			// In Simple mode the generated mips of the bright buffer act as the blur. The
			// composite then reads the input at slot 0 and the whole mip-chained bright buffer at
			// slot 1.
			if (EffectProperties.BlurMode == BloomMode.Simple) {
				//build mip chain first
				graphicsContext.BuildMipChain(brightBuffer.Resource.ReadView);
				
				//then resolve image
				graphicsContext.PushFrameBuffer(outputFrameBuffer);
				graphicsContext.ResourceBindings.AttachTextureReadView(input, 0, ResourceBindingStageFlags.Pixel);
				graphicsContext.ResourceBindings.AttachTextureReadView(brightBuffer.Resource.ReadView, 1, ResourceBindingStageFlags.Pixel);
				graphicsContext.SetPipelineState(shaders.GetPipelineState_Composite());
				graphicsContext.DrawPoints(3, 0);
				graphicsContext.PopFrameBuffer();
			}
			else if (EffectProperties.BlurMode == BloomMode.Tent) {
				//resolve image
				//down scale  first
				var psDown = shaders.GetPipelineState_Tent_Down();
				var psUp = shaders.GetPipelineState_Tent_Up();
				var psComp = shaders.GetPipelineState_Tent_Composite();

				var brightRenderSliceViews = brightBuffer.Resource.MipRenderSliceViews;
				var brightReadViews = brightBuffer.Resource.MipReadSliceViews;

				//check mip slice directly
				int miplevels = brightBuffer.Resource.MipRenderSliceViews.Length;
				// Example: 11 slice views and LevelCount 4 gives 4 levels. With 1 level or fewer,
				// both loops are skipped and the composite reads the unblurred bright image.
				miplevels = Math.Min(miplevels, EffectProperties.LevelCount);

				graphicsContext.SetPipelineState(psDown);

				// Down-sample: mip i-1 is read to write mip i, e.g. 0→1, 1→2, 2→3 for four levels.
				// Only InvTargetSize is rewritten, to the source mip's size; the other Settings
				// fields keep their earlier values.
				for (int i = 1; i < miplevels; i++) {
					config.InvTargetSize = new Vector2(1f / brightReadViews[i - 1].Size.Width, 1f / brightReadViews[i - 1].Size.Height);
					graphicsContext.WriteConstantBuffer(constantBuffer, ref config);

					graphicsContext.PushFrameBuffer(FrameBufferView.FromRenderViews(new Texture2dRenderView[]{ brightRenderSliceViews[i]}));
					graphicsContext.ResourceBindings.AttachTextureReadView(brightReadViews[i - 1], 1, ResourceBindingStageFlags.Pixel);
					graphicsContext.DrawPoints(3, 0);
					graphicsContext.PopFrameBuffer();
				}
				//then upscale
				graphicsContext.SetPipelineState(psUp);
				//save last one
				graphicsContext.PushState(additive);
				// Up-sample under additive blending, coarsest first: mip i+1 is read and added
				// onto mip i's down-sampled content (3→2, 2→1, 1→0), so mip 0 ends up carrying
				// every level.
				for (int i = miplevels - 2; i >= 0; i--) {
					config.InvTargetSize = new Vector2(1f / brightReadViews[i + 1].Size.Width, 1f / brightReadViews[i + 1].Size.Height);
					graphicsContext.WriteConstantBuffer(constantBuffer, ref config);

					graphicsContext.PushFrameBuffer(FrameBufferView.FromRenderViews(new Texture2dRenderView[]{ brightRenderSliceViews[i]}));
					graphicsContext.ResourceBindings.AttachTextureReadView(brightReadViews[i + 1], 1, ResourceBindingStageFlags.Pixel);
					graphicsContext.DrawPoints(3, 0);
					graphicsContext.PopFrameBuffer();
				}
				//blend onto original image
				graphicsContext.PopState();
				// The composite writes the output frame buffer from the bright buffer at slot 1,
				// with the input still at slot 0 from before the branch.
				graphicsContext.SetPipelineState(psComp);
				graphicsContext.PushFrameBuffer(outputFrameBuffer);
				graphicsContext.ResourceBindings.AttachTextureReadView(brightBuffer.Resource.ReadView, 1, ResourceBindingStageFlags.Pixel);
				graphicsContext.DrawPoints(3, 0);
				graphicsContext.PopFrameBuffer();
			}

			//IMPORTANT: this is required in case of direct3d, simulates the state otherwise we get exception about conflicting state
			graphicsContext.ResourceBindings.DetachResourceReadView(0, ResourceBindingStageFlags.Pixel);
			graphicsContext.ResourceBindings.DetachResourceReadView(1, ResourceBindingStageFlags.Pixel);
			//then finally return intermediate texture
			brightBuffer.Unlock();
		}

		/// <summary>
		/// Frees the constant buffer and returns both shader collections to the factory; the unit
		/// must not be applied afterwards.
		/// </summary>
		public void Dispose() {
			constantBuffer.Dispose();
			graphicsDevice.ShaderCollectionFactory.Release(shaders);
			graphicsDevice.ShaderCollectionFactory.Release(blitShaders);
		}
	}
}
