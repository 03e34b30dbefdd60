using System;
using System.Runtime.InteropServices;
using SeldaVik.Core.Graphics;
using SharpDX;
using SharpDX.Direct3D11;

namespace SeldaVik.Graphics.Direct3D11.Compositing
{
	/// <summary>
	/// A shift RGB effect.
	/// </summary>
	[ComVisible(false)]
	public class ShiftRGBEffectUnit : IEffectUnit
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
		private ShiftRGBShaders shaders;
		private DynamicConstantBuffer constantBuffer;
		private EffectUnitDescriptor descriptor;
		private cbuffer constantBufferStruct;
		#endregion

		#region (De-)Initialization
		/// <summary>
		/// Creates a new instance of <see cref="ShiftRGBEffectUnit"/>.
		/// </summary>
		/// <param name="graphicsDevice">The graphics device used to create and draw resources.</param>
		/// <exception cref="ArgumentNullException"><paramref name="graphicsDevice"/> is <see langword="null"/>.</exception>
		public ShiftRGBEffectUnit(Direct3D11GraphicsDevice graphicsDevice)
		{
			//Requirement checks
			if (graphicsDevice == null)
			{
				//Exception: required argument is missing
				throw new ArgumentNullException(nameof(graphicsDevice));
			}

			//Set members
			this.graphicsDevice = graphicsDevice;
			constantBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cbuffer>();
			shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection(
				(() => new ShiftRGBShaders(graphicsDevice)), SchaderCollectionStorage.Default);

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
			ShiftRGBControlMode controlMode = EffectProperties.ControlMode;
			Texture2dReadView controlTexture = EffectProperties.ControlTexture;

			// With MaskAsControl, the mask replaces ControlTexture. The global mask mode takes the
			// context mask, and any other mode takes the local mask.
			if (EffectProperties.MaskAsControl)
			{
				controlTexture = (EffectProperties.MaskProperties.MaskMode == EffectUnitMaskProperties.MaskSelectionMode.Global)
					? processorContext.MaskTexture : EffectProperties.MaskProperties.LocalMask;
			}
			// A null control texture forces Disabled, so the control pipeline never samples an
			// unbound slot.
			if (controlMode != ShiftRGBControlMode.Disabled && controlTexture == null)
			{
				controlMode = ShiftRGBControlMode.Disabled;
			}
			// The control texture is bound to slot 1 only when a control mode stays active, and
			// the cleanup task at the end is added under the same condition.
			if (controlMode != ShiftRGBControlMode.Disabled)
			{
				graphicsDevice.GraphicsContext.ResourceBindings.AttachTextureReadView(
					controlTexture, 1, ResourceBindingStageFlags.Pixel);
			}
			if (EffectProperties.MaskProperties.UseLocalMask)
			{
				processorContext.ApplyCustomMask(EffectProperties.MaskProperties.LocalMask);
				var pipelineState = shaders.GetPipelineStateMask(controlMode);
				commandEncoder.SetPipelineState(pipelineState);
			}
			else if (processorContext.MaskTexture != null && EffectProperties.MaskProperties.UseMask)
			{
				var pipelineState = shaders.GetPipelineStateMask(controlMode);
				commandEncoder.SetPipelineState(pipelineState);
			}
			else
			{
				var pipelineState = shaders.GetPipelineState(controlMode);
				commandEncoder.SetPipelineState(pipelineState);
			}
			// The struct field is reused across frames and overwritten each Apply.
			constantBufferStruct.RedDirection = EffectProperties.RedDirection;
			constantBufferStruct.GreenDirection = EffectProperties.GreenDirection;
			constantBufferStruct.BlueDirection = EffectProperties.BlueDirection;
			constantBufferStruct.Strength = EffectProperties.Strength;

			// Mirror addressing reflects shifted lookups that fall past the edge instead of
			// clamping them.
			commandEncoder.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(
				SamplerStatePreset.LinearMirror), 0, ResourceBindingStageFlags.Pixel);
			commandEncoder.WriteConstantBuffer(constantBuffer, ref constantBufferStruct);

			//Set resource bindings
			commandEncoder.ResourceBindings.AttachConstantBuffer(constantBuffer, 0, ResourceBindingStageFlags.Pixel);

			//Append cleanup task
			if (controlMode != ShiftRGBControlMode.Disabled)
			{
				processorContext.AppendCustomCleanTask(Cleanup);
			}
		}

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
			constantBuffer.Dispose();
			graphicsDevice.ShaderCollectionFactory.Release(shaders);
		}
		#endregion

		#region Inner Classes
		/// <summary>
		/// Properties for the <see cref="ShiftRGBEffectUnit"/>.
		/// </summary>
		public class Properties
		{
			/// <summary>
			/// Gets or sets the mask properties.
			/// </summary>
			public EffectUnitMaskProperties MaskProperties = new EffectUnitMaskProperties();

			/// <summary>
			/// Gets or sets the red channel shift direction vector.
			/// </summary>
			public Vector2 RedDirection;
			/// <summary>
			/// Gets or sets the green channel shift direction vector.
			/// </summary>
			public Vector2 GreenDirection;
			/// <summary>
			/// Gets or sets the blue channel shift direction vector.
			/// </summary>
			public Vector2 BlueDirection;
			/// <summary>
			/// Gets or sets the shift strength.
			/// </summary>
			public Vector3 Strength;

			/// <summary>
			/// Gets or sets the control mode.
			/// </summary>
			public ShiftRGBControlMode ControlMode;
			/// <summary>
			/// Gets or sets the control texture.
			/// </summary>
			public Texture2dReadView ControlTexture;
			/// <summary>
			/// If set to <see langword="true"/>, enables the use mask texture as control texture.
			/// </summary>
			public bool MaskAsControl;
		}

		/// <summary>
		/// The Padding entry fills the register after three Vector2s, so Strength starts on a fresh
		/// 16-byte register. That gives 24 bytes of directions, 8 of padding, then 12 for Strength.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private struct cbuffer
		{
			public Vector2 RedDirection;
			public Vector2 GreenDirection;
			public Vector2 BlueDirection;
			public Vector2 Padding;
			public Vector3 Strength;
		}
		#endregion
	}
}
