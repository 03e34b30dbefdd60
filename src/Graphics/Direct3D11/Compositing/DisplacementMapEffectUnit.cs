using System;
using System.Runtime.InteropServices;
using SeldaVik.Core.Graphics;
using SharpDX;
using SharpDX.Direct3D11;

namespace SeldaVik.Graphics.Direct3D11.Compositing
{
	/// <summary>
	/// A displacement map distortion effect.
	/// </summary>
	[ComVisible(false)]
	public class DisplacementMapEffectUnit : IEffectUnit
	{
		#region Properties
		/// <inheritdoc cref="IEffectUnit.Descriptor"/>
		public EffectUnitDescriptor Descriptor
		{
			get { return descriptor; }
		}

		/// <summary>
		/// Gets the set effect properties.
		/// </summary>
		public Properties EffectProperties { get; private set; }
		#endregion

		#region Member Variables
		private Direct3D11GraphicsDevice graphicsDevice;
		private DisplacementMapShaders shaders;
		private DynamicConstantBuffer constantBuffer;
		private EffectUnitDescriptor descriptor;
		#endregion

		#region (De-)Initialization
		/// <summary>
		/// Creates a new instance of <see cref="DisplacementMapEffectUnit"/>.
		/// </summary>
		/// <param name="graphicsDevice">The graphics device used to create and draw resources.</param>
		/// <exception cref="ArgumentNullException"><paramref name="graphicsDevice"/> is <see langword="null"/>.</exception>
		public DisplacementMapEffectUnit(Direct3D11GraphicsDevice graphicsDevice)
		{
			//Requirement checks
			if (graphicsDevice == null)
			{
				//Exception: required argument is missing
				throw new ArgumentNullException(nameof(graphicsDevice));
			}

			//Set members
			this.graphicsDevice = graphicsDevice;
			constantBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<float>();
			shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection(
				(() => new DisplacementMapShaders(graphicsDevice)), SchaderCollectionStorage.Default);

			//Init
			descriptor = new EffectUnitDescriptor();
			EffectProperties = new Properties();
		}
		#endregion

		#region Methods
		/// <inheritdoc cref="IEffectUnit.Apply"/>
		public void Apply(IEffectProcessorContext processorContext, Texture2dReadView input)
		{
			Direct3D11GraphicsContext commandEncoder = graphicsDevice.GraphicsContext;
			// A local mask wins over the global one. Otherwise the masked state is chosen only
			// when the context has a mask texture and the unit opts in. With neither, the unmasked
			// state is used.
			if (EffectProperties.MaskProperties.UseLocalMask)
			{
				processorContext.ApplyCustomMask(EffectProperties.MaskProperties.LocalMask);
				var pipelineState = shaders.GetPipelineState(EffectProperties.Blend, true);
				commandEncoder.SetPipelineState(pipelineState);
			}
			else if (processorContext.MaskTexture != null && EffectProperties.MaskProperties.UseMask)
			{
				var pipelineState = shaders.GetPipelineState(EffectProperties.Blend, true);
				commandEncoder.SetPipelineState(pipelineState);
			}
			else
			{
				var pipelineState = shaders.GetPipelineState(EffectProperties.Blend, false);
				commandEncoder.SetPipelineState(pipelineState);
			}
			// Strength goes to constant buffer slot 0, which was created for a single float.
			commandEncoder.WriteConstantBuffer(constantBuffer, ref EffectProperties.Strength);

			//Set resource bindings
			commandEncoder.ResourceBindings.AttachConstantBuffer(constantBuffer, 0, ResourceBindingStageFlags.Pixel);
			// With no sampler set, a linear wrap sampler is used, so displacement lookups tile
			// rather than clamp at the edges.
			if (EffectProperties.TextureSampler != null)
			{
				commandEncoder.ResourceBindings.AttachSampler(
					EffectProperties.TextureSampler, 0, ResourceBindingStageFlags.Pixel);
			}
			else
			{
				commandEncoder.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(
						SamplerStatePreset.LinearWrap), 0, ResourceBindingStageFlags.Pixel);
			}
			// Slot 2 always gets a linear clamp sampler, whatever sampler is chosen for slot 0.
			commandEncoder.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(
				SamplerStatePreset.LinearClamp), 2, ResourceBindingStageFlags.Pixel);
			// The displacement texture stays bound to pixel slot 1 until the cleanup task runs.
			// This is so it does not linger into later effects.
			commandEncoder.ResourceBindings.AttachTextureReadView(
				EffectProperties.DisplacementTexture, 1, ResourceBindingStageFlags.Pixel);

			//Append cleanup task
			processorContext.AppendCustomCleanTask(Cleanup);
		}

		/// <summary>
		/// Unbinds pixel slot 1, the slot the displacement texture was attached to in Apply.
		/// </summary>
		private void Cleanup()
		{
			graphicsDevice.GraphicsContext.ResourceBindings.DetachResourceReadView(
				1, ResourceBindingStageFlags.Pixel);
		}
		#endregion

		#region Disposal
		/// <inheritdoc cref="IDisposable.Dispose"/>
		public void Dispose()
		{
			graphicsDevice.ShaderCollectionFactory.Release(shaders);
			constantBuffer.Dispose();
		}
		#endregion

		#region Inner Classes
		/// <summary>
		/// Properties for the <see cref="DisplacementMapEffectUnit"/>.
		/// </summary>
		public class Properties
		{
			/// <summary>
			/// Gets or sets the mask properties.
			/// </summary>
			public EffectUnitMaskProperties MaskProperties = new EffectUnitMaskProperties();

			/// <summary>
			/// Gets or sets the distortion strength.
			/// </summary>
			public float Strength;

			/// <summary>
			/// Gets or sets the blend toggle.
			/// </summary>
			public bool Blend;

			/// <summary>
			/// Gets or sets the desired texture sampler.
			/// </summary>
			public SharpDX.Direct3D11.SamplerState TextureSampler;

			/// <summary>
			/// Gets or sets the displacement texture.
			/// </summary>
			public Texture2dReadView DisplacementTexture;
		}
		#endregion
	}
}
