/*
 * Blends two textures into an owned render target sized like the first input, using a shader
 * pipeline chosen by colour blend mode and alpha fetch mode. The public Apply checks the inputs
 * and resizes the target if needed. It then stores the modes and opacity in renderData, binds both
 * inputs into the binding table and queues the private Apply, which later reads renderData and the
 * table to draw. Because renderData and the table are shared fields, the values they hold at
 * execution time are the ones used.
 */
using System;
using System.Runtime.InteropServices;
using SeldaVik.Core;
using SeldaVik.Graphics.Direct3D11;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using SeldaVik.Core.Collections;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using DX = SharpDX;
using SeldaVik.Core.Attributes;
using mode = SeldaVik.Graphics.Direct3D11.Compositing.AlphaFetchMode;
using blendMode = SeldaVik.Graphics.Direct3D11.Compositing.ColorBlendMode;
using COLORBLEND = SeldaVik.Graphics.Direct3D11.Compositing.ColorBlendMode;

namespace SeldaVik.Library.Graphics.Direct3D11
{
	[ComVisible(false)]
	[ServiceImporter]
	public class SimpleMixer : IDisposable
	{
		private readonly Direct3D11GraphicsDevice graphicsDevice;
		private SeldaVik.Graphics.Direct3D11.Compositing.SimpleBlendShaders blendShaders;
		/// <summary>
		/// Identity matrix for the vertex stage, made once and never written again.
		/// </summary>
		private ImmutableConstantBuffer textureTransformBuffer;
		/// <summary>
		/// Receives the opacity each time the queued pass runs.
		/// </summary>
		private DynamicConstantBuffer constantBuffer;
		private Texture2dRenderView renderView;
		private Texture2dReadView readView;
		private FrameBufferView frameBuffer;
		private RenderData renderData;
		private const string CommandName = "SimpleMixer";
		ResourceBindingTable table;

		public SimpleMixer(Direct3D11GraphicsDevice graphicsDevice)
		{
			if (graphicsDevice == null)
			{
				throw new ArgumentNullException("graphicsDevice");
			}

			this.graphicsDevice = graphicsDevice;
			textureTransformBuffer = this.graphicsDevice.ResourceFactory.CreateImmutableConstantBuffer(Matrix.Identity);
			constantBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Vector2>();
			blendShaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<SeldaVik.Graphics.Direct3D11.Compositing.SimpleBlendShaders>(Core.Graphics.SchaderCollectionStorage.Default);

			// Slot layout: pixel shader resources 0 and 1 hold the two inputs, the vertex stage
			// gets the transform buffer, and the pixel stage gets the opacity buffer and a linear
			// clamp sampler.
			table = new ResourceBindingTableBuilder()
				.AddShaderResourcesEntry(0, 2, ResourceBindingStageFlags.Pixel)
				.AddStaticConstantBufferEntry(textureTransformBuffer.NativePointer, 0, ResourceBindingStageFlags.Vertex)
				.AddStaticConstantBufferEntry(constantBuffer.NativePointer, 0, ResourceBindingStageFlags.Pixel)
				.AddStaticSamplerPreset(graphicsDevice, Core.Graphics.SamplerStatePreset.LinearClamp, 0, ResourceBindingStageFlags.Pixel)
				.Build();
		}


		void Apply(Direct3D11GraphicsContext graphicsContext)
		{
			var pipeLine = blendShaders.GetPipelineState(renderData.blendMode, renderData.alphaMode);
			graphicsContext.SetPipelineState(pipeLine);
			// No vertex buffer is bound; the draw below issues three vertices as one triangle
			// list.
			graphicsContext.AttachNullLayout(PrimitiveTopology.TriangleList);

			graphicsContext.PushFrameBuffer(frameBuffer);
			graphicsContext.WriteConstantBuffer(constantBuffer, ref renderData.opacity);

			graphicsContext.ResourceBindings.AttachTable(ref table);
			graphicsContext.DrawPoints(3);
			graphicsContext.ResourceBindings.DetachTable(ref table);

			graphicsContext.PopFrameBuffer();
		}

		 [Metadata("flt.library.graphics.direct3d11.compositing.simplemixer", "SimpleMixer", "Direct3D11", SubCategory = "Compositing", Author = "daldetro", Help = "")]
		[Operator(false)]
		[Content("Output", ContentAttributeType.Texture)]
		public Texture2dReadView Apply(Texture2dReadView input1, Texture2dReadView input2,bool swapInputs
			, blendMode blendMode = COLORBLEND.Normal, mode alphaMode = mode.Self, float opacity = 0)
		{
			// With one input missing, the other is returned as it is, with no blend and no draw.
			if (input1 == null && input2 == null)
				return null;

			if (input1 == null)
				return input2;

			if (input2 == null)
				return input1;

			// Swapping comes before the size check, so the output follows the swapped first input:
			// input1 at 1920x1080, input2 at 1280x720 and swapInputs true give a 1280x720 target.
			if(swapInputs)
				DX.Utilities.Swap(ref input1, ref input2);

			// A size change throws away both views, so the block below builds a new target.
			if (renderView != null && input1.Size != renderView.Size) {

				renderView.Dispose();
				readView.Dispose();
				readView = null;
				renderView = null;
			}

			if (renderView == null)
			{
				// Only the views are kept; the target object itself is disposed at the end of the
				// using block.
				using (RenderTarget2d rendertarget = RenderTarget2d.SingleMip(this.graphicsDevice, input1.Size, Format.R8G8B8A8_UNorm, false))
				{
					readView = rendertarget.AcquireReadView();
					renderView = rendertarget.AcquireRenderView();
					frameBuffer = new FrameBufferView(renderView);
				}
			}

			renderData.alphaMode = alphaMode;
			renderData.blendMode = blendMode;
			renderData.opacity = opacity;
			table.SetShaderResource(0, 0, input1.View.NativePointer);
			table.SetShaderResource(0, 1, input2.View.NativePointer);

			var cmd = new GraphicsCommand()
			{
				Id = Guid.Empty,
				Name = CommandName,
				Task = new GraphicsCommandDelegate(Apply)
			};
			this.graphicsDevice.CommandEncoder.PushCommand(ref cmd);

		
			return readView;
		}

		public void Dispose()
		{
			Core.Utilities.SafeDispose(ref renderView);
			Core.Utilities.SafeDispose(ref readView);
			Core.Utilities.SafeDispose(ref constantBuffer);
			Core.Utilities.SafeDispose(ref textureTransformBuffer);
			graphicsDevice.ShaderCollectionFactory.Release(blendShaders);
		}

		struct RenderData
		{
			public blendMode blendMode;
			public mode alphaMode;
			public float opacity;
		}
	}
}
