using System;
using System.Runtime.InteropServices;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11.Compositing
{
	/// <summary>
	/// A sobel effect unit.
	/// </summary>
	[ComVisible(false)]
	public class SobelEffectUnit : IEffectUnit
	{
		#region Special Types
		/// <summary>
		/// The apply modes of the <see cref="SobelEffectUnit"/>.
		/// </summary>
		public enum Mode
		{
			/// <summary>
			/// Apply gradients to the luminance of the image.
			/// </summary>
			Luminance = 0,
			/// <summary>
			/// Apply gradients to the alpha of the image.
			/// </summary>
			Alpha = 1,
			/// <summary>
			/// Apply gradients to areas on a control texture.
			/// </summary>
			ControlTexture = 2,
		}
		#endregion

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
		private SobelShaders shaders;
		private EffectUnitDescriptor descriptor;
		private DynamicConstantBuffer constantBuffer;
		#endregion

		#region (De-)Initialization
		/// <summary>
		/// Creates a new instance of <see cref="SobelEffectUnit"/>.
		/// </summary>
		/// <param name="graphicsDevice">The graphics device used to create and draw resources.</param>
		/// <exception cref="ArgumentNullException"><paramref name="graphicsDevice"/> is <see langword="null"/>.</exception>
		public SobelEffectUnit(Direct3D11GraphicsDevice graphicsDevice)
		{
			//Requirement checks
			if (graphicsDevice == null)
			{
				//Exception: required argument is missing
				throw new ArgumentNullException(nameof(graphicsDevice));
			}

			//Set members
			this.graphicsDevice = graphicsDevice;
			shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection(
				(() => new SobelShaders(graphicsDevice)), SchaderCollectionStorage.Default);

			//Init
			descriptor = new EffectUnitDescriptor();
			EffectProperties = new Properties();
			constantBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<float>();
		}
		#endregion

		#region Methods
		/// <inheritdoc cref="IEffectUnit.Apply"/>
		public void Apply(IEffectProcessorContext processorContext, Texture2dReadView input)
		{
			Direct3D11GraphicsContext commandEncoder = graphicsDevice.GraphicsContext;

			//Set constant buffer
			commandEncoder.WriteConstantBuffer(constantBuffer, EffectProperties.Threshold * EffectProperties.Threshold);
			commandEncoder.ResourceBindings.AttachConstantBuffer(constantBuffer, 0, ResourceBindingStageFlags.Pixel);

			//Set state
			bool useMask = false;
			if (EffectProperties.MaskProperties.UseLocalMask)
			{
				processorContext.ApplyCustomMask(EffectProperties.MaskProperties.LocalMask);
				useMask = true;
			}
			else if (processorContext.MaskTexture != null && EffectProperties.MaskProperties.UseMask)
			{
				useMask = true;
			}

			Mode mode = EffectProperties.ApplyMode;
			// ControlTexture mode without a texture falls back to Luminance rather than sampling
			// an empty slot.
			if (mode == Mode.ControlTexture && EffectProperties.ControlTexture == null)
			{
				mode = Mode.Luminance;
			}
			if (mode == Mode.ControlTexture)
			{
				var pipelineState = shaders.GetPipelineStateControlTexture(useMask);
				commandEncoder.SetPipelineState(pipelineState);
				commandEncoder.ResourceBindings.AttachTextureReadView(
					EffectProperties.ControlTexture, 1, ResourceBindingStageFlags.Pixel);
				// The cleanup task is added only in this branch, because only this mode binds slot
				// 1.
				processorContext.AppendCustomCleanTask(Detach);
			}
			else if (mode == Mode.Luminance)
			{
				var pipelineState = shaders.GetPipelineStateLuminance(useMask);
				commandEncoder.SetPipelineState(pipelineState);
			}
			else
			{
				var pipelineState = shaders.GetPipelineStateAlpha(useMask);
				commandEncoder.SetPipelineState(pipelineState);
			}
		}

		private void Detach()
		{
			graphicsDevice.GraphicsContext.ResourceBindings.DetachResourceReadView(1, ResourceBindingStageFlags.Pixel);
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
		/// Properties for the <see cref="SobelEffectUnit"/>.
		/// </summary>
		public class Properties
		{
			/// <summary>
			/// Gets or sets the mask properties.
			/// </summary>
			public EffectUnitMaskProperties MaskProperties = new EffectUnitMaskProperties();

			/// <summary>
			/// Gets or sets the control texture used for <see cref="Mode.ControlTexture"/>.
			/// </summary>
			public Texture2dReadView ControlTexture;

			/// <summary>
			/// Gets or sets the gradient threshold factor (0.0 .. 1.0).
			/// </summary>
			public float Threshold = 0.25f;

			/// <summary>
			/// Gets or sets the apply mode.
			/// </summary>
			public Mode ApplyMode;
		}
		#endregion
	}
}
