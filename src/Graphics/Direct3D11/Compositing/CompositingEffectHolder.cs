using System;
using System.Runtime.InteropServices;
using SeldaVik.Core.Graphics;
using SharpDX;
using SharpDX.DXGI;

namespace SeldaVik.Graphics.Direct3D11.Compositing
{
	/// <summary>
	/// Wraps a single-pass render command with input and mask texture slots, a mask sampler, a
	/// dry/wet constant buffer and an optional default constant buffer.
	/// </summary>
	[ComVisible(false)]
	public class CompositingEffectHolder : IDisposable
	{
		#region Property Fields
		private readonly Direct3D11GraphicsDevice graphicsDevice;
		private UnmanagedDynamicConstantBuffer defaultConstantBuffer;
		private DynamicConstantBuffer drywetcbuffer;
		#endregion

		#region Member Variables
		private SinglePassRenderCommand renderCommand;

		private int defaultConstantBufferIndex;
		private int dryWetTableIndex;
		private int inputTextureIndex;
		private float dryWet;
		private int maskTextureIndex;
		private int maskSamplerIndex;
		#endregion

		#region Properties
		public Texture2dReadView ReadView
		{
			get { return renderCommand.ReadView; }
		}

		public ref ResourceBindingTable BindingTable
		{
			get { return ref renderCommand.ResourceTable; }
		}
		#endregion

		#region Initialization
		public CompositingEffectHolder(
			Direct3D11GraphicsDevice graphicsDevice, ResourceBindingTableBuilder tableBuilder,
			string name, int defaultConstantBufferSize)
		{
			this.graphicsDevice = graphicsDevice;
			drywetcbuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<float>();
			// A default buffer entry is added only for a positive size. With a size of zero,
			// defaultConstantBuffer stays null and the buffer methods skip it.
			if (defaultConstantBufferSize > 0)
			{
				// Each index records the builder's count before its entry is added, so it points
				// at that entry in the finished table.
				defaultConstantBufferIndex = tableBuilder.ConstantBufferCount;
				tableBuilder.AddConstantBufferEntry(0, 1, ResourceBindingStageFlags.Pixel);
				defaultConstantBuffer =
					graphicsDevice.ResourceFactory.CreateUnmanagedConstantBuffer(
						defaultConstantBufferSize, 0, ResourceBindingStageFlags.Pixel);
			}
			dryWetTableIndex = tableBuilder.ConstantBufferCount;
			// Register numbers in this section are shader slots: b10 for dry/wet, t0 for the
			// input, t32 for the mask and s1 for the mask sampler.
			tableBuilder.AddConstantBufferEntry(10, 1, ResourceBindingStageFlags.Pixel);
			inputTextureIndex = tableBuilder.ShaderResourceCount;
			tableBuilder.AddShaderResourcesEntry(0, 1, ResourceBindingStageFlags.Pixel);
			maskTextureIndex = tableBuilder.ShaderResourceCount;
			tableBuilder.AddShaderResourcesEntry(32, 1, ResourceBindingStageFlags.Pixel);
			maskSamplerIndex = tableBuilder.SamplerCount;
			tableBuilder.AddSamplerEntry(1, 1, ResourceBindingStageFlags.Pixel);

			// The command is built only after every entry is added, since it takes its layout from
			// the builder.
			renderCommand = new SinglePassRenderCommand(this.graphicsDevice, tableBuilder, name);
			renderCommand.AddCallback(WriteData);

			renderCommand.ResourceTable.SetConstantBuffer(dryWetTableIndex, 0, drywetcbuffer.NativePointer);
			renderCommand.ResourceTable.SetSampler(maskSamplerIndex, 0, graphicsDevice.RenderStates.Sampler.GetState(
				SamplerStatePreset.LinearClamp).NativePointer);

			if (defaultConstantBuffer != null)
			{
				renderCommand.ResourceTable.SetConstantBuffer(
					defaultConstantBufferIndex, 0, defaultConstantBuffer.NativePointer);
			}
			// The mask starts unbound. The sampler set just above is cleared here too, so it is
			// set only until construction ends.
			renderCommand.ResourceTable.SetShaderResource(maskTextureIndex, 0, IntPtr.Zero);
			renderCommand.ResourceTable.SetSampler(maskSamplerIndex, 0, IntPtr.Zero);
		}
		#endregion

		#region Methods
		public void SetPipelineState(PipelineState state)
		{
			renderCommand.SetPipelineStateRef(ref state);
		}

		public void AddCallback(Action<Direct3D11GraphicsContext> callback)
		{
			renderCommand.AddCallback(callback);
		}

		/// <summary>
		/// Writes effect data of type <typeparamref name="T"/> to the default constant buffer for binding
		/// and later usage.
		/// </summary>
		/// <typeparam name="T">The type of data to write.</typeparam>
		/// <param name="data">The actual data to write.</param>
		public void WriteDefaultBufferData<T>(ref T data) where T : struct
		{
			// This does nothing when no default buffer was created. The data is uploaded only
			// later, when WriteData flushes it.
			defaultConstantBuffer?.Write(0, ref data);
		}

		/// <summary>
		/// Sets the dry/wet value.
		/// The dry/wet value is used to mix the output result with the original input value.
		/// </summary>
		/// <param name="dryWet">The dry/wet value.</param>
		public void SetDryWet(float dryWet)
		{
			// This is only stored here. It reaches the GPU in WriteData when the command runs.
			this.dryWet = dryWet;
		}

		/// <summary>
		/// Sets up basic rendering properties.
		/// </summary>
		/// <param name="inputView">The input texture.</param>
		/// <param name="outputSize">The size of the output texture. If <see langword="null"/>, uses the input size.</param>
		/// <param name="customRenderState">The custom rendering state for this command.</param>
		public void SetProperties(Texture2dReadView inputView, Size2? outputSize = null,
			RenderState customRenderState = null)
		{
			// Output is always R8G8B8A8_UNorm, and it defaults to the input size.
			renderCommand.SetOutputProperties(outputSize ?? inputView.Size, false, Format.R8G8B8A8_UNorm);
			renderCommand.SetRenderState(customRenderState);
		}

		/// <summary>
		/// Sets up effect unit mask properties and the mask pipeline state.
		/// </summary>
		/// <param name="maskProperties">The mask properties.</param>
		/// <param name="maskPipelineState">The pipeline state for masked operation.</param>
		public void SetMaskProperties(EffectUnitMaskProperties maskProperties, PipelineState maskPipelineState)
		{
			maskProperties = maskProperties ?? EffectUnitMaskProperties.Default;
			// The mask pipeline is set only when the mask is enabled and a local mask exists.
			// Otherwise the mask and sampler slots are cleared and the pipeline state is left
			// unchanged.
			if (maskProperties.UseMask && maskProperties.LocalMask != null)
			{
				renderCommand.ResourceTable.SetShaderResource(
					maskTextureIndex, 0, maskProperties.LocalMask.View.NativePointer);
				SetPipelineState(maskPipelineState);
			}
			else
			{
				renderCommand.ResourceTable.SetShaderResource(maskTextureIndex, 0, IntPtr.Zero);
				renderCommand.ResourceTable.SetSampler(maskSamplerIndex, 0, IntPtr.Zero);
			}
		}

		private void WriteData(Direct3D11GraphicsContext graphicsContext)
		{
			// Runs as a render callback, so both buffers receive the values current at execution
			// time.
			defaultConstantBuffer?.Flush(graphicsContext);
			graphicsContext.WriteConstantBuffer(drywetcbuffer, dryWet);
		}

		/// <summary>
		/// Processes the input view and pushes the results to the internal output buffer.
		/// The <see cref="ReadView"/> texture contains the output texture after processing.
		/// </summary>
		/// <param name="inputView">The input view to process.</param>
		public void Apply(Texture2dReadView inputView)
		{
			// The input is rebound on every Apply, so the same holder can process different
			// inputs.
			renderCommand.ResourceTable.SetShaderResource(inputTextureIndex, 0, inputView.View.NativePointer);
			graphicsDevice.CommandEncoder.PushBaseCommand(renderCommand);
		}

		#endregion

		#region Disposal
		public void Dispose()
		{
			// Disposal happens in reverse order: first the command, then the buffers it points to.
			SeldaVik.Core.Utilities.SafeDispose(ref renderCommand);
			SeldaVik.Core.Utilities.SafeDispose(ref drywetcbuffer);
			SeldaVik.Core.Utilities.SafeDispose(ref defaultConstantBuffer);
		}
		#endregion
	}
}
