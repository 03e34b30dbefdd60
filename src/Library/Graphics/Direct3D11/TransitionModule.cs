/*
 * Holds two node classes. BlendUnitFunctions builds the blend-unit settings and the blend units
 * that the mixers take as lists, reusing one instance of each across calls. CombineScenes merges
 * two colour textures, with optional depth textures, into an owned render target sized like the
 * first input. Its Apply checks the inputs, resizes the target, binds the four textures into its
 * binding table and queues Process, which draws with the scene-combining pipeline.
 */
using System;
using System.Runtime.InteropServices;
using SeldaVik.Core;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Compositing;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using SeldaVik.Core.Collections;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using DX = SharpDX;
using SeldaVik.Core.Attributes;

namespace SeldaVik.Library.Graphics.Direct3D11
{
	[ComVisible(false)]
	[ServiceImporter]
	public class BlendUnitFunctions
	{
		/// <summary>
		/// Returned by every BlendUnitProperties call and used by BlendUnit when no properties are
		/// passed, so it holds whatever the last BlendUnitProperties call set.
		/// </summary>
		readonly BlendUnitProperties props = new BlendUnitProperties();

		/// <summary>
		/// Every BlendUnit call fills and returns this same object.
		/// </summary>
		readonly BlendUnit unit = new BlendUnit();

		[Metadata("flt.library.graphics.direct3d11.compositing.blendunitproperties", "BlendUnitProperties", "Direct3D11", SubCategory = "Compositing", Author = "daldetro", Help = "")]
		[Operator(false)]
		public BlendUnitProperties BlendUnitProperties([Order(500)] RectangleF viewport, bool enabled = true,
			ColorBlendMode blendMode = ColorBlendMode.Normal, AlphaFetchMode alphaChannel = AlphaFetchMode.Static, float opacity = 1,
			SamplerState sampler = null, bool enableLookup = false, bool enableAlphaMack = false, bool invertAlphaMask = false, bool useCustomViewport = false)
		{
			props.Enabled = enabled;
			props.BlendMode = blendMode;
			props.AlphaChannel = alphaChannel;
			props.Sampler = sampler;
			props.Opacity = opacity;
			props.EnableLookupTexture = enableLookup;
			props.EnableAlphaMask = enableAlphaMack;
			props.UseCustomViewport = useCustomViewport;
			props.Viewport = new DX.ViewportF(viewport.X, viewport.Y, viewport.Width, viewport.Height);
			props.InvertAlphaMask = invertAlphaMask;

			return props;
		}

		[Metadata("flt.library.graphics.direct3d11.compositing.blendunitnode", "BlendUnit", "Direct3D11", SubCategory = "Compositing", Author = "daldetro", Help = "")]
		[Operator(false)]
		public BlendUnit BlendUnit(BlendUnitProperties properties, Texture2dReadView inputTexture, LookupMaskSource lookupMaskSource)
		{
			// A missing lookup/mask source becomes a fresh empty LookupMaskSource on each call, so
			// the unit never carries null there; a missing properties object falls back to the
			// shared props field.
			unit.LookupMaskSource = lookupMaskSource ?? new LookupMaskSource();
			unit.InputTexture = inputTexture;
			unit.Properties = properties ?? props;
			return unit;
		}
	}

	[ComVisible(false)]
	[ServiceImporter]
	public class CombineScenes : IDisposable
	{
		private readonly Direct3D11GraphicsDevice graphicsDevice;
		private CombineSceneShaders shaders;
		private Texture2dRenderView renderView;
		private Texture2dReadView readView;
		private FrameBufferView frameBuffer;
		/// <summary>
		/// One shader-view range, set up in the constructor as four pixel-stage slots: 0 and 1 for
		/// the colour inputs, 2 and 3 for the depths.
		/// </summary>
		ResourceBindingTable table = new ResourceBindingTable(1, 0, 0, 0);

		public CombineScenes(Direct3D11GraphicsDevice graphicsDevice)
		{
			if (graphicsDevice == null)
			{
				throw new ArgumentNullException("graphicsDevice");
			}

			this.graphicsDevice = graphicsDevice;
			shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<CombineSceneShaders>(Core.Graphics.SchaderCollectionStorage.Default);

			table.InitShaderView(0, 0, 4, ResourceBindingStageFlags.Pixel);
		}

		void Process(Direct3D11GraphicsContext graphicsContext)
		{
			var pipeLine = shaders.GetPipeline;
			graphicsContext.SetPipelineState(pipeLine);
			graphicsContext.AttachNullLayout(PrimitiveTopology.TriangleList);

			// The frame buffer is pushed before the draw and popped after it, which scopes the
			// target to this pass.
			graphicsContext.PushFrameBuffer(frameBuffer);
			graphicsContext.ResourceBindings.AttachTable(ref table);
			graphicsContext.DrawPoints(3);
			graphicsContext.ResourceBindings.DetachTable(ref table);

			graphicsContext.PopFrameBuffer();
		}

		[Metadata("flt.library.graphics.direct3d11.compositing.combinescenes", "CombineScenes", "Direct3D11", SubCategory = "Compositing", Author = "daldetro", Help = "")]
		[Operator(false)]
		[Content("Output", ContentAttributeType.Texture)]
		public Texture2dReadView Apply(Texture2dReadView input1, Texture2dReadView input2, Texture2dReadView depth1, Texture2dReadView depth2)
		{
			// If one colour input is missing, the other is returned unchanged and the depth inputs
			// are ignored.
			if (input1 == null && input2 == null)
				return null;

			if (input1 == null)
				return input2;

			if (input2 == null)
				return input1;

			// Target size follows input1, and a different size disposes both views so that a new
			// target is built below.
			if (renderView != null && input1.Size != renderView.Size)
			{
				Core.Utilities.SafeDispose(ref renderView);
				Core.Utilities.SafeDispose(ref readView);
			}

			if (renderView == null)
			{
				using (RenderTarget2d rendertarget = RenderTarget2d.SingleMip(this.graphicsDevice, input1.Size, Format.R8G8B8A8_UNorm, false))
				{
					readView = rendertarget.AcquireReadView();
					renderView = rendertarget.AcquireRenderView();
					frameBuffer = new FrameBufferView(renderView);
				}
			}

			table.SetShaderResource(0, 0, input1.View.NativePointer);
			table.SetShaderResource(0, 1, input2.View.NativePointer);
			// A missing depth texture binds a zero pointer to its slot rather than skipping the
			// slot.
			table.SetShaderResource(0, 2, depth1 != null ? depth1.View.NativePointer : IntPtr.Zero);
			table.SetShaderResource(0, 3, depth2 != null ? depth2.View.NativePointer : IntPtr.Zero);

			var cmd = new GraphicsCommand()
			{
				Id = Guid.Empty,
				Name = CommandName,
				Task = new GraphicsCommandDelegate(Process)
			};

			graphicsDevice.CommandEncoder.PushCommand(ref cmd);

			return readView;
		}

		public void Dispose()
		{
			Core.Utilities.SafeDispose(ref renderView);
			Core.Utilities.SafeDispose(ref readView);
			graphicsDevice.ShaderCollectionFactory.Release(shaders);
		}

		const string CommandName = "Combine Scenes";
	}
}
