using System;
using System.Runtime.InteropServices;
using SeldaVik.Core.Graphics;
using SharpDX;

namespace SeldaVik.Graphics.Direct3D11.Compositing
{
	/// <summary>
	/// A vignette effect.
	/// </summary>
	[ComVisible(false)]
	public class VignetteEffectUnit : IEffectUnit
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
		private VignetteShaders shaders;
		private EffectUnitDescriptor descriptor;
		private DynamicConstantBuffer constantBuffer;
		#endregion

		#region (De-)Initialization
		/// <summary>
		/// Creates a new instance of <see cref="VignetteEffectUnit"/>.
		/// </summary>
		/// <param name="graphicsDevice">The graphics device used to create and draw resources.</param>
		/// <exception cref="ArgumentNullException"><paramref name="graphicsDevice"/> is <see langword="null"/>.</exception>
		public VignetteEffectUnit(Direct3D11GraphicsDevice graphicsDevice)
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
				(() => new VignetteShaders(graphicsDevice)), SchaderCollectionStorage.Default);

			//Init
			descriptor = new EffectUnitDescriptor();
			EffectProperties = new Properties();
			constantBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Vector4>();
		}
		#endregion

		#region Methods
		/// <inheritdoc cref="IEffectUnit.Apply"/>
		public void Apply(IEffectProcessorContext processorContext, Texture2dReadView input)
		{
			Direct3D11GraphicsContext commandEncoder = graphicsDevice.GraphicsContext;
			float aspect = 1.0f;
			if (EffectProperties.UseAspect)
			{
				// The aspect is width over height. For example, 1920×1080 gives about 1.78. When
				// UseAspect is off, it stays 1.
				aspect = (float)input.Size.Width / input.Size.Height;
			}
			// Intensity is uploaded inverted, so 0.5 stays 0.5 and 1 becomes 0.
			commandEncoder.WriteConstantBuffer(constantBuffer, new Vector4(EffectProperties.Radius,
				EffectProperties.Softness, 1f - EffectProperties.Intensity, aspect));
			commandEncoder.ResourceBindings.AttachConstantBuffer(constantBuffer, 0, ResourceBindingStageFlags.Pixel);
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
		/// Properties for the <see cref="VignetteEffectUnit"/>.
		/// </summary>
		public class Properties
		{
			/// <summary>
			/// Gets or sets the mask properties.
			/// </summary>
			public EffectUnitMaskProperties MaskProperties = new EffectUnitMaskProperties();

			/// <summary>
			/// Gets or sets the vignette radius (<c>0.0</c> .. <c>1.0</c>).
			/// </summary>
			public float Radius = 0.75f;
			/// <summary>
			/// Gets or sets the vignette softness.
			/// </summary>
			public float Softness = 0.45f;
			/// <summary>
			/// Gets or sets the vignette intensity.
			/// </summary>
			public float Intensity = 0.5f;

			/// <summary>
			/// If set to true, enables the vignette effect aspect-aware processing.
			/// </summary>
			public bool UseAspect = true;
		}
		#endregion
	}
}
