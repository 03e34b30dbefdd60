/*
 * Draws one colour channel of its input into a single-pass target, straight on the device's
 * graphics context rather than through the command encoder. The constructor gets a shader
 * collection from the device's factory, makes the pass holder and builds a binding table with one
 * pixel-stage shader resource. Apply puts the input in that table, sets a pipeline state chosen by
 * channel, draws and unbinds.
 */
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Compositing;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Library.Graphics.Direct3D11
{
	[ServiceImporter, ComVisible(false)]
	public class ExtractChannel : IDisposable
    {
		private Direct3D11GraphicsDevice graphicsDevice;
		private ExtractChannelShaders shaders;
		private SinglePassEffectHolder effectHolder;
		private ResourceBindingTable resourceTable;

		public ExtractChannel(Direct3D11GraphicsDevice graphicsDevice)
        {
			if (graphicsDevice == null)
			{
				throw new ArgumentNullException("graphicsDevice");
			}
			this.graphicsDevice = graphicsDevice;

			this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection(() => new ExtractChannelShaders(this.graphicsDevice), Core.Graphics.SchaderCollectionStorage.Default);
			this.effectHolder = new SinglePassEffectHolder(this.graphicsDevice);

			// One entry at slot 0 with a count of 1, visible only to the pixel stage, where the
			// input texture is placed.
			this.resourceTable = new ResourceBindingTableBuilder()
				.AddShaderResourcesEntry(0, 1, ResourceBindingStageFlags.Pixel)
				.Build();
		}

		[Metadata("flt.library.graphics.direct3d11.compositing.extractChannel", "ExtractChannel", "Direct3D11", SubCategory = "Compositing", Author = "daldetro", Help = "")]
		[Operator(false)]
		[Content("Output", ContentAttributeType.Texture)]
		public Texture2dReadView Apply([Default(true)]bool enabled, Texture2dReadView input, Core.Graphics.ColorChannel colorChannel)
		{
			if (input == null)
			{
				return null;
			}

			if (!enabled)
			{
				return input;
			}

			this.effectHolder.SetProperties(input.Size, null);

			this.resourceTable.SetShaderResource(0, 0, input.View.NativePointer);

			var graphicsContext = this.graphicsDevice.GraphicsContext;

			var pipelineState = this.shaders.GetPipelineState(colorChannel, false);
			graphicsContext.SetPipelineState(pipelineState);
			// The table is attached after the pipeline state and before the pass, and detached
			// right after it, so the input is not left bound on the shared context.
			graphicsContext.ResourceBindings.AttachTable(ref this.resourceTable);

			this.effectHolder.Apply(graphicsContext);

			graphicsContext.ResourceBindings.DetachTable(ref this.resourceTable);

			return this.effectHolder.ReadView;
		}

		public void Dispose()
		{
			// The shader collection is handed back to the factory that made it, not disposed here.
			this.graphicsDevice.ShaderCollectionFactory.Release(this.shaders);
			this.effectHolder.Dispose();
			this.resourceTable.Dispose();
		}
	}
}
