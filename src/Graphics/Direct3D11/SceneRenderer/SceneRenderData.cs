/*
 * Gathers what one scene render needs: output size and sample count, render options and clear
 * colour, the camera, the layers split by pass, lights, the environment and irradiance maps,
 * density volumes, light maps and post processors.
 */
using SharpDX;
using SharpDX.Direct3D11;
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
	using System.Collections.Generic;
	using Core;
	using Core.Collections;
	using Core.Graphics;
	using Core.Graphics.Lights;
	using LayerRenderer;

	[ComVisible(false)]
	public struct SceneRenderData
	{
		public Size2 RenderSize;
		public MsaaSampleCount SampleCount;
		public SceneRenderOptions renderOptions;
		public Color4 clearColor;


		public Camera Camera;

		public Spread<RenderLayerItem> opaqueLayers;
		public Spread<RenderLayerItem> alphaMaskLayers;
		public Spread<RenderLayerItem> transparentLayers;
		public Spread<RenderLayerItem> overlayLayers;
		public RenderSpace overlayLayerRenderSpace;
		public Spread<RenderLayerItem> editorLayers;

		public IReadOnlyList<Spread<Light>> lights;


		public Texture2dReadView environmentMap;
		public Texture2dReadView irradianceMap;

		public Spread<Texture3dReadView> densityVolumes;

		// Lightmaps to apply to the scene
		public Spread<Texture2dReadView> lightMaps;


		public IReadOnlyList<ScenePostProcessorDelegate> postProcessors;

		/// <summary>
		/// True only when the options leave editor layers enabled and
		/// editorLayers.HasValidElement() also holds; if either check fails, the result is false.
		/// </summary>
		public bool IsEditorLayerEnabled => !renderOptions.DisableEditorLayers && editorLayers.HasValidElement();
	}

}
