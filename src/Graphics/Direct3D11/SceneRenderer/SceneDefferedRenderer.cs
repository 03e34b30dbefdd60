/*
 * Renders one frame of a scene through a deferred pipeline and returns the texture that holds the
 * finished image. PrepareScene attaches the layer buffers and sets up lights and shadows.
 * RenderScene fills the G-buffers with opaque layers, optionally renders an alpha mask, then
 * attaches lights and shades unless ForceUnlit is set. After that it runs post processors, with
 * transparent layers added as one more command, and draws editor and overlay layers on top of the
 * result. The RenderLayerContext carries the opacity mask and depth read view between these
 * passes, and both are cleared before RenderScene returns.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    [ComVisible(false)]
    public class SceneDefferedRenderer : ISceneRenderer, IDisposable
    {
        /// <summary>
        /// Exposes the G-buffers of the inner renderer, so the views are the ones the last
        /// RenderScene sized.
        /// </summary>
        public DefferedFrameBuffer GBuffers => renderer.GBuffers;

        #region Fields

        Direct3D11GraphicsDevice graphicsDevice = null;
        Direct3D11GraphicsContext graphicsContext = null;

        RenderLayerContext layerContext;

        DefferedLightsShaders lightShaders;
        DefferedLightsShadersRayDepth lightShadersRayDepth;
        DefferedRenderer renderer;
        DrawTransparentObjectsUnit transparentUnit;

        RenderState defaultState;

        /// <summary>
        /// Reused across frames; RenderScene changes its aspect ratio to suit the overlay render
        /// space.
        /// </summary>
        Camera overlayCamera = new Camera();

        ScenePostProcessorRegisterContext postProcessorRegister;
        ScenePostProcessorContext postProcessorContext;

        SceneRenderOptions renderOptions;

        FrameBufferView editorFrameBuffer = FrameBufferView.Null;
        FrameBufferView overlayFrameBuffer = FrameBufferView.Null;

        Texture2dReadView finalOutput;

        Camera defaultCamera = new Camera();

        #endregion

        #region Creation

        public SceneDefferedRenderer(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;
            graphicsContext = graphicsDevice.GraphicsContext;

            layerContext = new RenderLayerContext(this.graphicsDevice, graphicsContext);
            postProcessorRegister = new ScenePostProcessorRegisterContext();
            postProcessorContext = new ScenePostProcessorContext(this.graphicsDevice);

            // Both light shader collections come from the device factory and are handed back
            // through Release in Dispose.
            lightShaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<DefferedLightsShaders>(
                () => new DefferedLightsShaders(graphicsDevice),
                SchaderCollectionStorage.Default);

            lightShadersRayDepth = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<DefferedLightsShadersRayDepth>(
                () => new DefferedLightsShadersRayDepth(graphicsDevice),
                SchaderCollectionStorage.Default);

            // The stencil states are built here and used only by the inner deferred renderer.
            renderer = new DefferedRenderer(graphicsDevice, lightShaders, lightShadersRayDepth, new StencilTestStates(graphicsDevice));
            transparentUnit = new DrawTransparentObjectsUnit(this.graphicsDevice);

            // Works on a clone of the device default, with LessEqual depth and stencil reference
            // 1. The lit states in StencilTestStates compare against the same reference value.
            defaultState = this.graphicsDevice.RenderStates.Default.Clone();
            defaultState.DepthStencil = this.graphicsDevice.RenderStates.DepthStencil.GetState(DepthStencilStatePreset.LessEqualReadWriteStencilReplace);
            defaultState.DepthStencilReference = 1;
        }

        #endregion

        #region Operations

        public void PrepareScene(SceneRenderData renderData)
        {
            // A missing camera is replaced by a new default Camera.
            var camera = renderData.Camera == null ? new Camera() : renderData.Camera; ;

            layerContext.AttachBuffers(graphicsContext);

            renderer.SetupLightsAndShadows(camera, renderData.lights, renderData.opaqueLayers, layerContext);
        }


        /// <summary>
        /// Renders the given scene data to a buffer and returns the deferred shading texture.
        /// </summary>
        /// <param name="renderData"></param>
        /// <returns></returns>
        public Texture2dReadView RenderScene(SceneRenderData renderData)
        {
            // When no camera is given, a fresh Camera is made here, separate from the one
            // PrepareScene made.
            var camera = renderData.Camera == null ? new Camera() : renderData.Camera; ;

            var size = renderData.RenderSize;
            // A camera-specific size replaces RenderSize for every target this frame. For example,
            // a 1920x1080 request with a custom 512x512 size renders the G-buffers, alpha mask and
            // overlays at 512x512.
            if (camera.Properties.UseCustomRenderSize)
            {
                size.Width = camera.Properties.CustomRenderSize.Width;
                size.Height = camera.Properties.CustomRenderSize.Height;
            }

            // Stored in a field so the ForceUnlit checks below all read the same options.
            renderOptions = renderData.renderOptions;

            // Prepare buffers and read all the information from the Gbuffers.
            renderer.SetTargetBuffer(size);

            // Only sized here; their depth and colour views are assigned later, once it is known
            // which texture holds the image.
            editorFrameBuffer.SetSize(size);
            overlayFrameBuffer.SetSize(size);

            renderer.densityVolumes = renderData.densityVolumes;
            renderer.lightMaps = renderData.lightMaps;

            // Deffered Renderer
            graphicsDevice.CommandEncoder.PushGroupNameOnly("Deffered renderer");

            graphicsDevice.CommandEncoder.PushGroupNameOnly("GBuffers");
            renderer.BeginGBufferPass(graphicsDevice.GraphicsContext, layerContext, camera);
            // The opaque layers draw with defaultState, which is popped before EndGBufferPass so
            // the G-buffer pass ends on the state it began with.
            graphicsContext.PushState(defaultState);
            renderData.opaqueLayers.RenderAll(graphicsDevice.CommandEncoder, layerContext);
            graphicsContext.PopState();
            renderer.EndGBufferPass(graphicsDevice.GraphicsContext, layerContext);
            graphicsDevice.CommandEncoder.PopGroup();

            // ------- Alpha Channel Mask Render -------
            ResourcePoolEntry<RenderTargetWithReadView, RenderTargetDesc> opacityMaskRT = null;
            if (renderData.alphaMaskLayers.HasValidElement())
            {
                var alphaResCache = graphicsDevice.ResourceCache;
                var alphaRTDesc = new RenderTargetDesc();
                // One 8-bit channel at scene size, without mips or compute access, is enough to
                // hold a per-pixel opacity value.
                alphaRTDesc.Format = Format.R8_UNorm;
                alphaRTDesc.IsComputeVisible = false;
                alphaRTDesc.MipChain = false;
                alphaRTDesc.MipChainSliceAccess = false;
                alphaRTDesc.Size = size;

                opacityMaskRT = alphaResCache.LockRenderTarget(alphaRTDesc);

                // The mask pass writes its colour to the mask target and shares the depth view of
                // the G-buffers.
                var opacityMaskBuffer = FrameBufferView.FromDepthAndRenderViews(GBuffers.DepthWriteView, new[] { opacityMaskRT.Resource.RenderView });

                // Cleared to white, so pixels that no alpha mask layer touches keep a mask value
                // of 1.0.
                layerContext.GraphicsContext.ClearRenderTarget(opacityMaskRT.Resource.RenderView, Color4.White);

                var alphaMaskPass = new LayerRenderPass(graphicsDevice,
                                                        opacityMaskBuffer,
                                                        RenderPhaseType.Alpha,
                                                        camera,
                                                        renderData.alphaMaskLayers,
                                                        graphicsDevice.RenderStates.Combined.GetState(RenderStatePreset.Transparent3d));

                alphaMaskPass.Apply(graphicsDevice.GraphicsContext, layerContext);

                // Later passes read the mask through the layer context until it is set back to
                // null after the frame.
                layerContext.OpacityMask = opacityMaskRT.Resource.ReadView;
            }

            // Do not run lighting passes if unlit.
            if (!renderOptions.ForceUnlit)
            {
                graphicsDevice.CommandEncoder.PushGroupNameOnly("Attach Lights");
                renderer.AttachLights(graphicsDevice.GraphicsContext, renderData.opaqueLayers, layerContext, renderData.lights, camera.Frustum);
                graphicsDevice.CommandEncoder.PopGroup();

                // Shade
                graphicsDevice.CommandEncoder.PushGroupNameOnly("Apply Shading");
                renderer.ApplyShading(renderData.environmentMap, renderData.irradianceMap, renderOptions);
                graphicsDevice.CommandEncoder.PopGroup();
            }

            //Effectors
            layerContext.DepthReadView = GBuffers.DepthReadView;

            // The command list starts from the frame's post processors. The transparent unit is
            // registered after them, so it joins the same list.
            postProcessorRegister.BeginCollect(renderData.postProcessors);

            if (renderData.transparentLayers.HasValidElement())
            {
                transparentUnit.RenderLayerContext = layerContext;
                transparentUnit.TransparentLayers = renderData.transparentLayers;
                postProcessorRegister.Register(transparentUnit);
            }

            // Post processing runs only when there is at least one command and
            // EnablePostProcessors is set. In the other branch the registered commands, including
            // the transparent unit, are not applied here.
            if (postProcessorRegister.Commands.Count > 0 && renderData.renderOptions.EnablePostProcessors)
            {
                // The input image is the shaded texture when lit and the unlit diffuse view under
                // ForceUnlit. The normal, depth and stencil views are the same in both cases.
                if (!renderOptions.ForceUnlit)
                {
                    postProcessorContext.SetSceneResult(camera,
                                                        renderer.ShadedTexture,
                                                        renderer.GBuffers.NormalOcclusionView,
                                                        renderer.GBuffers.DepthReadView,
                                                        renderer.GBuffers.StencilReadView,
                                                        renderer.GBuffers.ReadonlyDepthView);
                }
                else
                {
                    postProcessorContext.SetSceneResult(camera,
                                                        renderer.GBuffers.DiffuseRoughView,
                                                        renderer.GBuffers.NormalOcclusionView,
                                                        renderer.GBuffers.DepthReadView,
                                                        renderer.GBuffers.StencilReadView,
                                                        renderer.GBuffers.ReadonlyDepthView);
                }

                postProcessorContext.EmissiveTexture = renderer.GBuffers.EmissiveView;

                postProcessorContext.Apply(graphicsContext, postProcessorRegister.Commands, renderData.renderOptions.AutoOrderPostProcessors);

                // Editor and overlay layers draw into the post processors' last write view, so
                // they land on top of the processed image that finalOutput returns.
                editorFrameBuffer.DepthView = (SharpDX.Direct3D11.DepthStencilView)renderer.GBuffers.DepthWriteView;
                editorFrameBuffer.RenderTargets[0] = (SharpDX.Direct3D11.RenderTargetView)postProcessorContext.LastWriteView;
                overlayFrameBuffer.RenderTargets[0] = (SharpDX.Direct3D11.RenderTargetView)postProcessorContext.LastWriteView;

                finalOutput = postProcessorContext.CurrentTexture;
            }
            else
            {
                // Without post processors, the editor and overlay layers draw straight into the
                // shaded texture. Under ForceUnlit it was not shaded this frame, so it takes the
                // unlit diffuse first.
                if (renderOptions.ForceUnlit)
                    graphicsDevice.CommandEncoder.EnqueueRenderCommandDelegate("Copy Unlit", ctx => ctx.Copy(renderer.GBuffers.DiffuseRoughView, renderer.ShadedTextureWriteView));
                editorFrameBuffer.DepthView = (SharpDX.Direct3D11.DepthStencilView)renderer.GBuffers.DepthWriteView;
                editorFrameBuffer.RenderTargets[0] = (SharpDX.Direct3D11.RenderTargetView)renderer.ShadedTextureWriteView;
                overlayFrameBuffer.RenderTargets[0] = (SharpDX.Direct3D11.RenderTargetView)renderer.ShadedTextureWriteView;

                finalOutput = renderer.ShadedTexture;
            }

            // Runs whether or not AttachLights ran this frame.
            renderer.DetachLights(graphicsContext);

            // The editor pass has no camera of its own and draws into the editor frame buffer,
            // which carries the G-buffer depth view.
            if (renderData.IsEditorLayerEnabled)
            {
                var editorLayerPass = new LayerRenderPass(graphicsDevice,
                                                          editorFrameBuffer,
                                                          RenderPhaseType.Editor,
                                                          null,
                                                          renderData.editorLayers);

                editorLayerPass.Apply(graphicsDevice.GraphicsContext, layerContext);
            }

            if (renderData.overlayLayers.HasValidElement())
            {
                // Each branch below sets the camera for one render space; a value matching none of
                // them keeps the stored overlay camera with its last aspect ratio.
                Camera overlayRenderCamera = overlayCamera;

                if (renderData.overlayLayerRenderSpace == RenderSpace.Default)
                {
                    // Default passes no camera to the overlay pass.
                    overlayRenderCamera = null;
                }
                else if (renderData.overlayLayerRenderSpace == RenderSpace.Screen)
                {
                    overlayCamera.AspectRatio = 1.0f;
                    overlayRenderCamera = overlayCamera;
                }
                else if (renderData.overlayLayerRenderSpace == RenderSpace.ScreenWithAspect)
                {
                    // The cast keeps the division in floating point. For 1920x1080 it gives about
                    // 1.778, where integer division would give 1.
                    overlayCamera.AspectRatio = size.Width / (float)size.Height;
                    overlayRenderCamera = overlayCamera;
                }
                else if (renderData.overlayLayerRenderSpace == RenderSpace.Projection)
                {
                    // A camera of its own, so the stored overlay camera stays the screen camera
                    // for later Screen and ScreenWithAspect frames.
                    overlayRenderCamera = new Camera(camera.Properties, "");
                    // Keeps the scene camera's properties but uses an identity view, so overlay
                    // geometry is placed by projection alone.
                    overlayRenderCamera.SetCustomView(Matrix.Identity);
                }

                var overlayLayerPass = new LayerRenderPass(graphicsDevice,
                                                           overlayFrameBuffer,
                                                           RenderPhaseType.Alpha,
                                                           overlayRenderCamera,
                                                           renderData.overlayLayers);
                overlayLayerPass.Apply(graphicsDevice.GraphicsContext, layerContext);
            }

            // Teardown order is the camera first, then the outer command group opened for the
            // deferred renderer, then the G-buffers.
            renderer.DetachCamera(graphicsDevice.GraphicsContext, layerContext, camera);

            graphicsDevice.CommandEncoder.PopGroup();
            renderer.DetachGBuffers(graphicsDevice.GraphicsContext);

            if (opacityMaskRT != null)
            {
                // Hands the mask target back to the cache. The context reference is also cleared,
                // so a later frame without alpha mask layers does not read a released target.
                opacityMaskRT.Unlock();
                opacityMaskRT = null;

                layerContext.OpacityMask = null;
            }

            layerContext.DepthReadView = null;

            return finalOutput;
        }

        /// <summary>
        /// Disposes the inner renderer and layer context, then returns both shader collections to
        /// the factory that created them.
        /// </summary>
        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref renderer);
            SeldaVik.Core.Utilities.SafeDispose(ref layerContext);

            graphicsDevice.ShaderCollectionFactory.Release(lightShaders);
            graphicsDevice.ShaderCollectionFactory.Release(lightShadersRayDepth);
        }

        /// <summary>
        /// Depth, stencil and emissive map straight to G-buffer views; any other kind gives null.
        /// </summary>
        public Texture2dReadView GetTexture(SceneTextureKind kind)
        {
            switch (kind)
            {
                case SceneTextureKind.Depth: return renderer.GBuffers.DepthReadView;
                case SceneTextureKind.Stencil: return renderer.GBuffers.StencilReadView;
                case SceneTextureKind.Emissive: return renderer.GBuffers.EmissiveView;
            }

            return null;
        }

        #endregion
    }
}
