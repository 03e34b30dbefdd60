using System;
using System.Runtime.InteropServices;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11.Compositing
{
	/// <summary>
	/// A invert effect.
	/// </summary>
	[ComVisible(false)]
	public class InvertEffectUnit : IEffectUnit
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
		private InvertShaders shaders;
		private EffectUnitDescriptor descriptor;
		#endregion

		#region (De-)Initialization
		/// <summary>
		/// Creates a new instance of <see cref="InvertEffectUnit"/>.
		/// </summary>
		/// <param name="graphicsDevice">The graphics device used to create and draw resources.</param>
		/// <exception cref="ArgumentNullException"><paramref name="graphicsDevice"/> is <see langword="null"/>.</exception>
		public InvertEffectUnit(Direct3D11GraphicsDevice graphicsDevice)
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
				(() => new InvertShaders(graphicsDevice)), SchaderCollectionStorage.Default);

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
			// UseMask is set. The Mode selects among pipeline states.
			if (EffectProperties.MaskProperties.UseLocalMask)
			{
				processorContext.ApplyCustomMask(EffectProperties.MaskProperties.LocalMask);
				var pipelineState = shaders.GetPipelineState(EffectProperties.Mode, true);
				commandEncoder.SetPipelineState(pipelineState);
			}
			else if (processorContext.MaskTexture != null && EffectProperties.MaskProperties.UseMask)
			{
				var pipelineState = shaders.GetPipelineState(EffectProperties.Mode, true);
				commandEncoder.SetPipelineState(pipelineState);
			}
			else
			{
				var pipelineState = shaders.GetPipelineState(EffectProperties.Mode, false);
				commandEncoder.SetPipelineState(pipelineState);
			}
		}
		#endregion

		#region Disposal
		/// <inheritdoc cref="IDisposable.Dispose"/>
		public void Dispose()
		{
			// Only the shader collection is released, since this unit creates no constant buffer.
			graphicsDevice.ShaderCollectionFactory.Release(shaders);
		}
		#endregion

		#region Inner Classes
		/// <summary>
		/// Properties for the <see cref="InvertEffectUnit"/>.
		/// </summary>
		public class Properties
		{
			/// <summary>
			/// Gets or sets the mask properties.
			/// </summary>
			public EffectUnitMaskProperties MaskProperties = new EffectUnitMaskProperties();

			/// <summary>
			/// Gets or sets the invert mode.
			/// </summary>
			public InvertShaders.Mode Mode;
		}
		#endregion
	}
}
