using System;
using System.Runtime.InteropServices;
using SeldaVik.Core.Graphics;
using SharpDX;
using SharpDX.Direct3D11;

namespace SeldaVik.Graphics.Direct3D11.Compositing
{
	/// <summary>
	/// Fast Pixelize/Blur Effect Unit.
	/// </summary>
	[ComVisible(false)]
	public class FastPixelizeOrBlurEffectUnit : IEffectUnit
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
		private FastPixelizeOrBlurShaders shaders;
		private DynamicConstantBuffer constantBuffer;
		private EffectUnitDescriptor descriptor;
		#endregion

		#region (De-)Initialization
		/// <summary>
		/// Creates a new instance of <see cref="FastPixelizeOrBlurEffectUnit"/>.
		/// </summary>
		/// <param name="graphicsDevice">The graphics device used to create and draw resources.</param>
		/// <exception cref="ArgumentNullException"><paramref name="graphicsDevice"/> is <see langword="null"/>.</exception>
		public FastPixelizeOrBlurEffectUnit(Direct3D11GraphicsDevice graphicsDevice)
		{
			//Requirement checks
			if (graphicsDevice == null)
			{
				//Exception: required argument is missing
				throw new ArgumentNullException(nameof(graphicsDevice));
			}

			//Set members
			this.graphicsDevice = graphicsDevice;
			constantBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Vector2>();
			shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection(
				(() => new FastPixelizeOrBlurShaders(graphicsDevice)), SchaderCollectionStorage.Default);

			//Init
			descriptor = new EffectUnitDescriptor() { RequiresMipChain = true };
			EffectProperties = new Properties();
		}
		#endregion

		#region Methods
		/// <inheritdoc cref="IEffectUnit.Apply"/>
		public void Apply(IEffectProcessorContext processorContext, Texture2dReadView input)
		{
			Direct3D11GraphicsContext commandEncoder = graphicsDevice.GraphicsContext;
			// A local mask takes priority. The global mask is used only if the context has one and
			// UseMask is set.
			if (EffectProperties.MaskProperties.UseLocalMask)
			{
				processorContext.ApplyCustomMask(EffectProperties.MaskProperties.LocalMask);
				var pipelineState = shaders.GetPipelineStateMask();
				commandEncoder.SetPipelineState(pipelineState);
			}
			else if (processorContext.MaskTexture != null && EffectProperties.MaskProperties.UseMask)
			{
				var pipelineState = shaders.GetPipelineStateMask();
				commandEncoder.SetPipelineState(pipelineState);
			}
			else
			{
				var pipelineState = shaders.GetPipelineState();
				commandEncoder.SetPipelineState(pipelineState);
			}

			// Amount is scaled by the input's mip count. For example, Amount 0.5 on a 10-level
			// input gives 5. The dry/wet value shares the same Vector2.
			var data = new Vector2(EffectProperties.Amount * input.MipLevels, EffectProperties.DryWet);
			commandEncoder.WriteConstantBuffer(constantBuffer, ref data);

			//Set resource bindings
			commandEncoder.ResourceBindings.AttachConstantBuffer(constantBuffer, 0, ResourceBindingStageFlags.Pixel);

			// Blur uses linear filtering, while pixelize uses point sampling to keep hard-edged
			// blocks. Both clamp at the borders.
			if (EffectProperties.Blur)
			{
				commandEncoder.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(
					SamplerStatePreset.LinearClamp), 0, ResourceBindingStageFlags.Pixel);
			}
			else
			{
				commandEncoder.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(
					SamplerStatePreset.PointClamp), 0, ResourceBindingStageFlags.Pixel);
			}
		}
		#endregion

		#region Disposal
		/// <inheritdoc cref="IDisposable.Dispose"/>
		public void Dispose()
		{
			constantBuffer.Dispose();
			graphicsDevice.ShaderCollectionFactory.Release(shaders);
		}
		#endregion

		#region Inner Classes
		/// <summary>
		/// Properties for the <see cref="FastPixelizeOrBlurEffectUnit"/>.
		/// </summary>
		public class Properties
		{
			/// <summary>
			/// Gets or sets the mask properties.
			/// </summary>
			public EffectUnitMaskProperties MaskProperties = new EffectUnitMaskProperties();

			/// <summary>
			/// Gets or sets the blur toggle.
			/// </summary>
			public bool Blur;

			/// <summary>
			/// Gets or sets the pixelization strength.
			/// </summary>
			public float Amount;

			/// <summary>
			/// Gets or sets the dry/wet value.
			/// </summary>
			public float DryWet;
		}
		#endregion
	}
}
