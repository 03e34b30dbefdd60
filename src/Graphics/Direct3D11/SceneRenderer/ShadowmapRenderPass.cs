/*
 * Renders one light's shadow map. The constructor locks a pooled 32-bit depth buffer sized from
 * the light's shadow map settings, Render draws the opaque layers into it from the given camera,
 * and Dispose returns the buffer to the pool. ShadowMap exposes the depth texture and
 * ViewProjection exposes the camera matrix used to fill it.
 */
namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
	using System;
using System.Runtime.InteropServices;
    using SharpDX;
using SharpDX.Direct3D11;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Graphics.Lights;
using SeldaVik.Core.Collections;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;

	[ComVisible(false)]
	public struct ShadowmapRenderPass : IDisposable
	{
		Light light;
		Camera camera;
		ResourcePoolEntry<DepthBufferWithReadView, DepthBufferDesc> shadowMapResource;
	
		public ShadowmapRenderPass(Direct3D11GraphicsDevice graphicsDevice, SeldaVik.Core.Graphics.Lights.Light light, Camera camera)
		{
			this.light = light;
			this.camera = camera;
			// The depth buffer is square, with ShadowMapWidth for both sides, and it stays locked
			// until Dispose unlocks it.
			this.shadowMapResource = graphicsDevice.ResourceCache.LockDepthStencil(
				new DepthBufferDesc()
				{
					Format = DepthFormat.d32,
					Size = new Size2(light.ShadowMapSettings.ShadowMapWidth, light.ShadowMapSettings.ShadowMapWidth)
				});
		}

		public void Render(IGraphicsCommandEncoder commandEncoder, RenderLayerContext layerContext, Spread<RenderLayerItem> opaqueLayers)
		{
			commandEncoder.PushGroupNameOnly("Shadow map");
			var graphicsContext = layerContext.GraphicsContext;
			layerContext.PushCamera(graphicsContext, camera);
			// Frame buffer size and render phase are set before drawing, so the layers render
			// against the shadow map's size and in ShadowMap mode.
			layerContext.SetFrameBufferSize(graphicsContext, shadowMapResource.Resource.ReadView.Size);
			layerContext.RenderPhase = RenderPhaseType.ShadowMap;
			
			graphicsContext.PushFrameBuffer(shadowMapResource.Resource.FrameBuffer);
			// Depth is cleared to 1.0 before any layer draws, so every drawn fragment with a depth
			// below that value is kept.
			graphicsContext.ClearDepth(shadowMapResource.Resource.DepthView, 1.0f, 0);

			opaqueLayers.RenderAll(commandEncoder, layerContext);

			// The camera and frame buffer are popped after drawing, undoing the pushes above.
			layerContext.PopCamera(graphicsContext);
			graphicsContext.PopFrameBuffer();
			commandEncoder.PopGroup();
		}

		public Light Light
		{
			get { return light; }
		}
		public Matrix ViewProjection
		{
			// Recomputed on each access from the camera's view and projection matrices, with view
			// applied first.
			get { return camera.ViewMatrix * camera.ProjectionMatrix; }
		}
		public Texture2dReadView ShadowMap
		{
			get { return shadowMapResource.Resource.ReadView; }
		}

		public void Dispose()
		{
			shadowMapResource.Unlock();
		}
	}
}
