/*
 * Three graph nodes each own a Direct3D 11 scene renderer. On every evaluation, a node turns its
 * pin inputs into one SceneRenderData, has the renderer prepare and then render it, and returns
 * the resulting texture along with extra views. The deferred and forward nodes always drive their
 * built-in renderer. The general node can instead hand rendering to a custom renderer supplied by
 * an injected controller, and that controller may rewrite the render data first. All three let an
 * attached control's size override the requested resolution, build their renderer once in the
 * constructor and release it in Dispose.
 */
using System;
using System.Collections.Generic;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Graphics.Lights;
using SeldaVik.Core.Input;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Graphics.Direct3D11.SceneRenderer;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using SharpDX.DXGI;
using SeldaVik.Core.Attributes;

namespace SeldaVik.Library.Graphics.Direct3D11
{
	[ServiceImporter, System.Runtime.InteropServices.ComVisible(false)]
	public class SceneDefferedRendererNode : IDisposable
	{
		/// <summary>
		/// Set through the Control event sink; when present, its attached control's size decides
		/// the render resolution instead of the width and height pins.
		/// </summary>
		private IFlareControlState controlState;
		private readonly Direct3D11GraphicsDevice graphicsDevice;
		/// <summary>
		/// Created once in the constructor and reused on every evaluation, so its G-buffers persist
		/// between calls; released in Dispose.
		/// </summary>
		private SceneDefferedRenderer renderer;

		[EventSink]
		public IFlareControlState Control { set { controlState = value; } }

		public SceneDefferedRendererNode(Direct3D11GraphicsDevice graphicsDevice)
		{
			if(graphicsDevice == null)
				throw new ArgumentNullException("graphicsDevice");

			this.graphicsDevice = graphicsDevice;
			renderer = new SceneDefferedRenderer(graphicsDevice);
		}

		[Metadata(
			"flt.library.graphics.direct3d11.renderers.sceneDeferredRenderer",
			"RenderDeffered", "Direct3D11", SubCategory = "Scene",
			Author = "exampleauthor", Help = "")]
		[Operator(false)]
		[Content("Output", ContentAttributeType.Texture)]
		public Texture2dReadView RenderSceneToTexture(
			SceneRenderOptions renderOptions,
			Spread<RenderLayerItem> opaqueLayers,
			Spread<RenderLayerItem> transparentLayers,
			Spread<RenderLayerItem> overlayLayers,
			Spread<RenderLayerItem> editorLayers,
			[Default(1280)]
			int width,
			[Default(720)]
			int height,
			[Default(true)]
			bool autoAspect,
			Camera camera,
			[DataCollector]
			IReadOnlyList<Spread<Light>> lights,
			Texture2dReadView environmentMap,
			Texture2dReadView irradianceMap,
			Spread<Texture3dReadView> densityVolumes,
			Spread<Texture2dReadView> lightMaps,
			[DataCollector]
			IReadOnlyList<ScenePostProcessorDelegate> postProcessors,
			[Default(true)]
			bool enablePostProcessors,
			[Default(true)]
			bool autoOrderPostProcessors,

			[Order(1)]
			out Texture2dReadView diffuseTexture,
			[Order(2)]
			out Texture2dReadView normalsTexture,
			[Order(3)]
			out Texture2dReadView specularTexture,
			[Order(4)]
			out Texture2dReadView emissiveTexture,
			[Order(5)]
			out Texture2dReadView depthTexture,
			[Order(6)]
			out Texture2dReadView stencilTexture)
		{
			// An attached control overrides both size pins, so an 800×600 control renders at
			// 800×600 even with the 1280×720 defaults; the int cast drops any fractional part of
			// the control size.
			width = controlState == null ? width : (int)controlState.AttachedControl.Size.Width;
			height = controlState == null ? height : (int)controlState.AttachedControl.Size.Height;

			// The toggle pins are written into the options before they are copied into the render
			// data, so they take precedence over whatever the incoming options held for these
			// flags.
			renderOptions.EnablePostProcessors = enablePostProcessors;
			renderOptions.AutoOrderPostProcessors = autoOrderPostProcessors;

			// This node always clears to black and renders with a single sample, whatever other
			// inputs say.
			var preparationData = new SceneRenderData
			{
				Camera = camera,
				clearColor = Color4.Black,
				editorLayers = editorLayers,
				environmentMap = environmentMap,
				irradianceMap = irradianceMap,
				lightMaps = lightMaps,
				lights = lights,
				opaqueLayers = opaqueLayers,
				overlayLayers = overlayLayers,
				postProcessors = postProcessors,
				renderOptions = renderOptions,
				RenderSize = new Size2(width, height),
				SampleCount = MsaaSampleCount.One,
				transparentLayers = transparentLayers
			};

			// PrepareScene runs before RenderScene, and both receive the same data object.
			renderer.PrepareScene(preparationData);
			var output = renderer.RenderScene(preparationData);

			// The G-buffer views are read after RenderScene, so they hold this frame's contents;
			// they stay owned by the renderer rather than by this node.
			diffuseTexture = renderer.GBuffers.DiffuseRoughView;
			normalsTexture = renderer.GBuffers.NormalOcclusionView;
			specularTexture = renderer.GBuffers.SpecularReflectionView;
			emissiveTexture = renderer.GBuffers.EmissiveView;
			depthTexture = renderer.GBuffers.DepthReadView;
			stencilTexture = renderer.GBuffers.StencilReadView;

			return output;
		}

		public void Dispose()
		{
			SeldaVik.Core.Utilities.SafeDispose(ref renderer);
		}
	}

	[ServiceImporter, System.Runtime.InteropServices.ComVisible(false)]
	public class SceneForwardRendererNode : IDisposable
	{
		private IFlareControlState controlState;
		private readonly Direct3D11GraphicsDevice graphicsDevice;
		/// <summary>
		/// Built once in the constructor and released in Dispose.
		/// </summary>
		private SceneForwardRenderer renderer;

		[EventSink]
		public IFlareControlState Control { set { controlState = value; } }

		public SceneForwardRendererNode(Direct3D11GraphicsDevice graphicsDevice)
		{
			if(graphicsDevice == null)
				throw new ArgumentNullException("graphicsDevice");

			this.graphicsDevice = graphicsDevice;
			renderer = new SceneForwardRenderer(graphicsDevice);
		}

		[Metadata(
			"flt.library.graphics.direct3d11.renderers.sceneForwardRenderer",
			"RenderForward", "Direct3D11", SubCategory = "Scene",
			Author = "exampleauthor", Help = "")]
		[Operator(false)]
		[Content("Output", ContentAttributeType.Texture)]
		public Texture2dReadView RenderSceneToTexture(
			Spread<RenderLayerItem> opaqueLayers,
			Spread<RenderLayerItem> transparentLayers,
			Spread<RenderLayerItem> overlayLayers,
			Spread<RenderLayerItem> editorLayers,
			[Default(1280)]
			int width,
			[Default(720)]
			int height,
			[Default(new float[] { 0.0f, 0.0f, 0.0f, 1.0f })]
			Color4 clearColor,
			[Default(true)]
			bool autoAspect,
			[Default(MsaaSampleCount.One)]
			MsaaSampleCount sampleCount,
			SceneRenderOptions renderOptions,
			Camera camera,
			[DataCollector]
			IReadOnlyList<Spread<Light>> lights,
			Texture2dReadView environmentMap,
			Texture2dReadView irradianceMap,
			[DataCollector]
			IReadOnlyList<ScenePostProcessorDelegate> postProcessors,
			[Default(true)]
			bool autoOrderPostProcessors,

			[Order(1)]
			out Texture2dReadView depthTexture,
			[Order(2)]
			out Texture2dDepthView readOnlyDepthTexture)
		{
			width = controlState == null ? width : (int)controlState.AttachedControl.Size.Width;
			height = controlState == null ? height : (int)controlState.AttachedControl.Size.Height;

			// Only the auto-order flag is copied here; this node has no pin for enabling post
			// processors, so that setting comes from the incoming options unchanged.
			renderOptions.AutoOrderPostProcessors = autoOrderPostProcessors;

			// Unlike the deferred node, clear colour and sample count come from pins, and no light
			// maps are supplied.
			var preparationData = new SceneRenderData
			{
				Camera = camera,
				clearColor = clearColor,
				editorLayers = editorLayers,
				environmentMap = environmentMap,
				irradianceMap = irradianceMap,
				lights = lights,
				opaqueLayers = opaqueLayers,
				overlayLayers = overlayLayers,
				renderOptions = renderOptions,
				postProcessors = postProcessors,
				RenderSize = new Size2(width, height),
				SampleCount = sampleCount,
				transparentLayers = transparentLayers
			};

			renderer.PrepareScene(preparationData);
			var output = renderer.RenderScene(preparationData);

			// Depth is exposed twice from the renderer's frame buffer after rendering: as a
			// readable texture and as a read-only depth view.
			depthTexture = renderer.FrameBuffer.DepthReadView;
			readOnlyDepthTexture = renderer.FrameBuffer.ReadonlyDepthView;

			return output;
		}

		public void Dispose()
		{
			SeldaVik.Core.Utilities.SafeDispose(ref renderer);
		}
	}

	[ServiceImporter, System.Runtime.InteropServices.ComVisible(false)]
	public class SceneRendererNode : IDisposable
	{
		private IFlareControlState controlState;
		private readonly Direct3D11GraphicsDevice graphicsDevice;
		/// <summary>
		/// Non-null only while a controller is set, because the controller builds it around the
		/// built-in renderer.
		/// </summary>
		private ISceneRenderer customRenderer;
		private ISceneRendererController controller;
		private SceneRenderer renderer;

		[EventSink]
		public IFlareControlState Control { set { controlState = value; } }

		[EventSink]
		public ISceneRendererController Controller
		{
			set
			{
				// The controller receives the built-in renderer, which exists from the constructor
				// on; assigning null clears the custom renderer, so later frames use the built-in
				// path again.
				customRenderer = value == null ? null : value.CreateCustomRenderer(this.renderer);
				controller = value;
			}
		}

		public SceneRendererNode(Direct3D11GraphicsDevice graphicsDevice)
		{
			if(graphicsDevice == null)
				throw new ArgumentNullException("graphicsDevice");

			this.graphicsDevice = graphicsDevice;
			renderer = new SceneRenderer(this.graphicsDevice);
		}

		[Metadata(
			"flt.library.graphics.direct3d11.renderers.sceneRenderer",
			"RenderScene", "Direct3D11", SubCategory = "",
			Author = "exampleauthor", Help = "")]
		[Operator(false)]
		[Content("Output", ContentAttributeType.Texture)]
		public Texture2dReadView RenderSceneToTexture(
			SceneRenderOptions renderOptions,
			Spread<RenderLayerItem> opaqueLayers,
			Spread<RenderLayerItem> alphaMaskLayers,
			Spread<RenderLayerItem> transparentLayers,
			Spread<RenderLayerItem> overlayLayers,
			Spread<RenderLayerItem> editorLayers,
			[Default(1280)]
			int width,
			[Default(720)]
			int height,
			[Default(true)]
			bool autoAspect,
			Camera camera,
			[Default(new float[] { 0.0f, 0.0f, 0.0f, 1.0f })]
			Color4 clearColor,
			[Default(MsaaSampleCount.One)]
			MsaaSampleCount sampleCount,
			RenderSpace overlayRenderSpace,
			[DataCollector]
			IReadOnlyList<Spread<Light>> lights,
			Texture2dReadView environmentMap,
			Texture2dReadView irradianceMap,
			Spread<Texture3dReadView> densityVolumes,
			Spread<Texture2dReadView> lightMaps,
			[DataCollector]
			IReadOnlyList<ScenePostProcessorDelegate> postProcessors,
			[Default(true)]
			bool enablePostProcessors,
			[Default(true)]
			bool autoOrderPostProcessors,
			[Order(5)]
			out Texture2dReadView depthTexture,
			[Order(6)]
			out Texture2dReadView stencilTexture,
			[Order(8)]
			out Texture2dReadView emissiveTexture)
		{
			width = controlState == null ? width : (int)controlState.AttachedControl.Size.Width;
			height = controlState == null ? height : (int)controlState.AttachedControl.Size.Height;

			renderOptions.EnablePostProcessors = enablePostProcessors;
			renderOptions.AutoOrderPostProcessors = autoOrderPostProcessors;

			var renderData = new SceneRenderData
			{
				Camera = camera,
				clearColor = clearColor,
				editorLayers = editorLayers,
				environmentMap = environmentMap,
				irradianceMap = irradianceMap,
				lightMaps = lightMaps,
				lights = lights,
				opaqueLayers = opaqueLayers,
				overlayLayers = overlayLayers,
				postProcessors = postProcessors,
				renderOptions = renderOptions,
				RenderSize = new Size2(width, height),
				SampleCount = sampleCount,
				transparentLayers = transparentLayers,
				overlayLayerRenderSpace = overlayRenderSpace,
				alphaMaskLayers = alphaMaskLayers,
			};

			// customRenderer is only assigned together with a non-null controller, so controller
			// is non-null here; a disabled controller sends rendering to the built-in path even
			// when a custom renderer exists.
			if(customRenderer != null && controller.Enabled)
			{
				if(controller != null && controller.Enabled)
					renderData = controller.ChangeRenderData(renderData);
				// The custom path calls no PrepareScene and takes depth, stencil and emissive
				// textures from the custom renderer instead of the built-in one.
				var customOutput = customRenderer.RenderScene(renderData);
				depthTexture = customRenderer.GetTexture(SceneTextureKind.Depth);
				stencilTexture = customRenderer.GetTexture(SceneTextureKind.Stencil);
				emissiveTexture = customRenderer.GetTexture(SceneTextureKind.Emissive);
				return customOutput;
			}

			// With an enabled controller but no custom renderer, the controller can still rewrite
			// the data before the built-in renderer prepares and renders it.
			if(controller != null && controller.Enabled)
				renderData = controller.ChangeRenderData(renderData);

			renderer.PrepareScene(renderData);
			var output = renderer.RenderScene(renderData);

			depthTexture = renderer.GetTexture(SceneTextureKind.Depth);
			stencilTexture = renderer.GetTexture(SceneTextureKind.Stencil);
			emissiveTexture = renderer.GetTexture(SceneTextureKind.Emissive);

			return output;
		}

		public void Dispose()
		{
			SeldaVik.Core.Utilities.SafeDispose(ref renderer);
		}
	}
}
