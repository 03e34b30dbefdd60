using System;
using System.Runtime.InteropServices;
using SeldaVik.Core.Graphics;
using SharpDX;
using SharpDX.Direct3D11;

namespace SeldaVik.Graphics.Direct3D11.Compositing
{
	/// <summary>
	/// A HSCB effect.
	/// </summary>
	[ComVisible(false)]
	public class HSCBEffectUnit : IEffectUnit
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
		private HSCBShader shaders;
		private DynamicConstantBuffer constantBuffer;
		private EffectUnitDescriptor descriptor;
		#endregion

		#region (De-)Initialization
		/// <summary>
		/// Creates a new instance of <see cref="HSCBEffectUnit"/>.
		/// </summary>
		/// <param name="graphicsDevice">The graphics device used to create and draw resources.</param>
		/// <exception cref="ArgumentNullException"><paramref name="graphicsDevice"/> is <see langword="null"/>.</exception>
		public HSCBEffectUnit(Direct3D11GraphicsDevice graphicsDevice)
		{
			//Requirement checks
			if (graphicsDevice == null)
			{
				//Exception: required argument is missing
				throw new ArgumentNullException(nameof(graphicsDevice));
			}

			//Set members
			this.graphicsDevice = graphicsDevice;
			constantBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<HSCBShader.cbuffer>();
			shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection(
				(() => new HSCBShader(graphicsDevice)), SchaderCollectionStorage.Default);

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
			// The fields are copied into the shader's own cbuffer layout each frame, so changes to
			// Properties take effect on the next Apply.
			var data = new HSCBShader.cbuffer
			{
				brightness = EffectProperties.brightness,
				contrast = EffectProperties.contrast,
				hueShift = EffectProperties.hueShift,
				saturation = EffectProperties.saturation,
			};
			commandEncoder.WriteConstantBuffer(constantBuffer, ref data);

			//Set resource bindings
			commandEncoder.ResourceBindings.AttachConstantBuffer(constantBuffer, 0, ResourceBindingStageFlags.Pixel);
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
		/// Properties for the <see cref="HSCBEffectUnit"/>.
		/// </summary>
		public class Properties
		{
			/// <summary>
			/// Gets or sets the mask properties.
			/// </summary>
			public EffectUnitMaskProperties MaskProperties = new EffectUnitMaskProperties();

			/// <summary>
			/// All four values default to zero.
			/// </summary>
			public float hueShift = 0.0f;
			public float brightness=0.0f;
			public float contrast = 0.0f;
			public float saturation = 0.0f;

		}
		#endregion
	}
}
