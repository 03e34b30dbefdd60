/*
 * Renders one scene frame with a forward path and returns the texture that holds the result.
 * RenderScene first sizes or recreates a frame buffer. It then queues delegates that bind the
 * camera, the culled lights and the environment maps, and runs an optional depth pre-pass and the
 * opaque pass. Transparent layers and post processors go to a post-processing chain, and editor
 * and overlay layers draw last onto whichever target holds the latest image. Most GPU work is
 * enqueued on the device's command encoder as delegates, so the fields they capture are read when
 * those commands run. The frame buffer persists across frames until its size, sample count or
 * format changes, or until ReleaseResources is called.
 */
using System;
using SharpDX.Direct3D11;

using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Graphics.Lights;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    public class SceneForwardRenderer : ISceneRenderer, IDisposable
    {
        /// <summary>
        /// Begin is queued in the prepare delegate, and End runs directly at the end of
        /// RenderScene.
        /// </summary>
        CameraBinder cameraBinder = new CameraBinder();
        /// <summary>
        /// Used only when the render data supplies no camera.
        /// </summary>
        Camera defaultCamera = new Camera();
        /// <summary>
        /// Kept across frames for the ScreenWithAspect overlay space, where only its aspect ratio
        /// is updated each frame.
        /// </summary>
        Camera overlayCamera = new Camera();

        Direct3D11GraphicsDevice graphicsDevice;

        /// <summary>
        /// Passed to every layer render call; RenderScene rewrites its phase, its render view and
        /// its depth read view during the frame.
        /// </summary>
        RenderLayerContext layerContext;
        SceneLightProcessor lightProcessor;

        ScenePostProcessorRegisterContext postProcessorRegister;
        ScenePostProcessorContext postProcessorContext;

        ForwardFrameBuffer frameBuffer;
        public ForwardFrameBuffer FrameBuffer { get { return frameBuffer; } }

        /// <summary>
        /// Both start as the null view. Each frame they are resized and their first render target
        /// is pointed at the current result.
        /// </summary>
        FrameBufferView editorFrameBuffer = FrameBufferView.Null;
        FrameBufferView overlayFrameBuffer = FrameBufferView.Null;

        /// <summary>
        /// Reused every frame as the post-processing command that draws the transparent layers.
        /// </summary>
        DrawTransparentObjectsUnit transparentUnit;

        public SceneForwardRenderer(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;

            layerContext = new RenderLayerContext(this.graphicsDevice, this.graphicsDevice.GraphicsContext);

            lightProcessor = new SceneLightProcessor(this.graphicsDevice);

            postProcessorRegister = new ScenePostProcessorRegisterContext();
            postProcessorContext = new ScenePostProcessorContext(this.graphicsDevice);

            transparentUnit = new DrawTransparentObjectsUnit(this.graphicsDevice);
        }

        /// <summary>
        /// The forward path needs no preparation step, because all of its work happens in
        /// RenderScene.
        /// </summary>
        public void PrepareScene(SceneRenderData renderData) { }

        public Texture2dReadView RenderScene(SceneRenderData renderData)
        {
            // Opens the outer named group, which is closed by the final PopGroup; the Opaque and
            // Editor groups nest inside it.
            graphicsDevice.CommandEncoder.PushGroupNameOnly("Render Forward");

            // HDR selects a 16-bit float target and otherwise 8-bit BGRA. Toggling this option
            // between frames therefore recreates the frame buffer.
            SharpDX.DXGI.Format format = renderData.renderOptions.PreferHdr ?
                SharpDX.DXGI.Format.R16G16B16A16_Float : SharpDX.DXGI.Format.B8G8R8A8_UNorm;

            Camera camera = renderData.Camera;
            int width = renderData.RenderSize.Width;
            int height = renderData.RenderSize.Height;

            MsaaSampleCount sampleCount = renderData.SampleCount;

            camera = camera == null ? defaultCamera : camera;

            // A custom camera size overrides the requested size. For example, a request of
            // 1920x1080 with a custom size of 512x512 gives a 512x512 frame buffer.
            if (camera.Properties.UseCustomRenderSize)
            {
                width = camera.Properties.CustomRenderSize.Width;
                height = camera.Properties.CustomRenderSize.Height;
            }

            // Any mismatch in width, height, sample count or format disposes the old buffer, so
            // the null check below creates a matching one.
            if (frameBuffer != null)
                if (frameBuffer.Size.Width != width || frameBuffer.Size.Height != height ||
                    frameBuffer.SampleCount != sampleCount || format != frameBuffer.Format)
                {
                    ReleaseResources();
                }


            if (frameBuffer == null)
                frameBuffer = new ForwardFrameBuffer(graphicsDevice,
                    new SharpDX.Size2(width, height), sampleCount, true, format);

            // The editor and overlay views take the same size, so their passes match the scene
            // target.
            editorFrameBuffer.SetSize(width, height);
            overlayFrameBuffer.SetSize(width, height);

            // These bindings are queued, so they take effect when the encoder runs this delegate,
            // ahead of the passes queued after it.
            graphicsDevice.CommandEncoder.EnqueueRenderCommandDelegate("Render Forward - Prepare data", ctx =>
            {
                layerContext.AttachBuffers(ctx);
                layerContext.SetFrameBufferSize(ctx, new SharpDX.Size2(width, height));
                layerContext.RenderView = frameBuffer.RenderView;

                // The camera uses the frame buffer's size, which equals width x height after the
                // recreate check above.
                cameraBinder.Begin(ctx, layerContext, camera, frameBuffer.Size, camera.AutoAspectRatio);

                // Lights are culled against the camera frustum before they are attached and
                // written.
                lightProcessor.ApplyCulledLights(renderData.lights, camera.Frustum);

                lightProcessor.Attach(ctx);
                lightProcessor.Write(ctx);

                // Binds a linear-clamp sampler on pixel slot 15, apart from slot 0, which the
                // materials in this code bind.
                ctx.ResourceBindings.AttachSampler(
                    graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearClamp),
                    15, ResourceBindingStageFlags.Pixel);

                // Each map is bound only when present, but the End Opaque delegate detaches both
                // slots either way.
                if (renderData.environmentMap != null)
                    ctx.ResourceBindings.AttachTextureReadView(renderData.environmentMap,
                        ConstantSlots.EnvironmentMapTextureSlot, ResourceBindingStageFlags.Pixel);

                if (renderData.irradianceMap != null)
                    ctx.ResourceBindings.AttachTextureReadView(renderData.irradianceMap,
                        ConstantSlots.IrradianceMapTextureSlot, ResourceBindingStageFlags.Pixel);
            });

            // The pre-pass renders the opaque layers in the DepthPrepass phase, starting a depth
            // pass with 1.0, which is the value the main pass otherwise clears to.
            if (renderData.renderOptions.EnableDepthPrepass)
            {
                frameBuffer.BeginDepthPass(layerContext.GraphicsContext, 1.0f);

                // Depth pre-pass
                layerContext.RenderPhase = RenderPhaseType.DepthPrepass;
                renderData.opaqueLayers.RenderAll(graphicsDevice.CommandEncoder, layerContext);

                graphicsDevice.CommandEncoder.EnqueueRenderCommandDelegate("Render Forward - End depth pre pass", ctx =>
                {
                    frameBuffer.EndPass(ctx);
                });
            }


            // After a pre-pass, depth is not cleared (null), so the main pass keeps the pre-pass
            // depth; without a pre-pass, depth is cleared to 1.0.
            float? clearDepth = 1.0f;

            // The readonly state pushed here is popped in the End Opaque delegate under the same
            // option, which keeps the state stack balanced.
            if (renderData.renderOptions.EnableDepthPrepass)
            {
                clearDepth = null;

                // Depth Prepass Readonly state
                graphicsDevice.CommandEncoder.EnqueueRenderCommandDelegate("Render Forward - Depth pre pass states", ctx =>
                {
                    ctx.PushState(graphicsDevice.RenderStates.Combined.GetState(RenderStatePreset.Default3dReadonly));
                });
            }


            frameBuffer.BeginPass(layerContext.GraphicsContext, renderData.clearColor, clearDepth);


            // Opaque
            layerContext.RenderPhase = RenderPhaseType.Forward;

            graphicsDevice.CommandEncoder.PushGroupNameOnly("Opaque");
            renderData.opaqueLayers.RenderAll(graphicsDevice.CommandEncoder, layerContext);
            graphicsDevice.CommandEncoder.PopGroup();

            // Ends the main pass and undoes the prepare bindings: the readonly state, the lights,
            // and the environment and irradiance slots. The sampler on slot 15 stays bound.
            graphicsDevice.CommandEncoder.EnqueueRenderCommandDelegate("Render Forward - End Opaque", ctx =>
            {
                frameBuffer.EndPass(ctx);

                if (renderData.renderOptions.EnableDepthPrepass)
                {
                    ctx.PopState();
                }

                lightProcessor.Detach(ctx);

                ctx.ResourceBindings.DetachResourceReadView(ConstantSlots.EnvironmentMapTextureSlot, ResourceBindingStageFlags.Pixel);
                ctx.ResourceBindings.DetachResourceReadView(ConstantSlots.IrradianceMapTextureSlot, ResourceBindingStageFlags.Pixel);
            });


            // Transparents - post processor
            layerContext.DepthReadView = frameBuffer.DepthReadView;

            // Starts collecting this frame's post-processor commands. The depth read view set just
            // above lets these commands read scene depth, and the transparent unit is added only
            // when there is at least one transparent slice.
            postProcessorRegister.BeginCollect(renderData.postProcessors);

            if (renderData.transparentLayers != null && renderData.transparentLayers.SliceCount > 0)
            {
                transparentUnit.RenderLayerContext = layerContext;
                transparentUnit.TransparentLayers = renderData.transparentLayers;

                postProcessorRegister.Register(transparentUnit);
            }

            // Post processors
            Texture2dReadView resultView;

            // When there are commands, the chain's last written view becomes the editor and
            // overlay target and its current texture is returned. Otherwise both layers draw
            // straight into the frame buffer, and its read view is returned.
            if (postProcessorRegister.Commands.Count > 0)
            {
                postProcessorContext.SetSceneResult(camera,
                    frameBuffer.ReadView, null, frameBuffer.DepthReadView,
                    frameBuffer.StencilReadView, frameBuffer.ReadonlyDepthView);

                postProcessorContext.Apply(graphicsDevice.GraphicsContext, postProcessorRegister.Commands,
                    renderData.renderOptions.AutoOrderPostProcessors);

                editorFrameBuffer.DepthView = frameBuffer.DepthView;
                editorFrameBuffer.RenderTargets[0] = postProcessorContext.LastWriteView;

                overlayFrameBuffer.RenderTargets[0] = postProcessorContext.LastWriteView;

                resultView = postProcessorContext.CurrentTexture;
            }
            else
            {
                editorFrameBuffer.DepthView = frameBuffer.DepthView;
                editorFrameBuffer.RenderTargets[0] = frameBuffer.RenderView;

                overlayFrameBuffer.RenderTargets[0] = frameBuffer.RenderView;

                resultView = frameBuffer.ReadView;
            }

            // Editor
            if (renderData.IsEditorLayerEnabled)
            {
                // Editor layers draw in the Editor phase with no camera argument, using the scene
                // depth through editorFrameBuffer.
                graphicsDevice.CommandEncoder.PushGroupNameOnly("Editor");

                var editorPass = new LayerRenderPass(
                    graphicsDevice, editorFrameBuffer, RenderPhaseType.Editor, null,
                    renderData.editorLayers);

                editorPass.Apply(graphicsDevice.GraphicsContext, layerContext);

                graphicsDevice.CommandEncoder.PopGroup();
            }

            // Overlay
            if (renderData.overlayLayers.HasValidElement())
            {
                // Picks the overlay camera by render space. Screen passes null, ScreenWithAspect
                // updates the stored camera, and Projection builds a camera from the scene
                // camera's properties.
                Camera renderCamera = overlayCamera;

                if (renderData.overlayLayerRenderSpace == RenderSpace.Screen)
                {
                    renderCamera = null;
                }
                else if (renderData.overlayLayerRenderSpace == RenderSpace.ScreenWithAspect)
                {
                    // Float division keeps the fraction, so 1920/1080 gives about 1.78 instead of
                    // the integer 1.
                    overlayCamera.AspectRatio = ((float)width) / height;
                    renderCamera = overlayCamera;
                }
                else if (renderData.overlayLayerRenderSpace == RenderSpace.Projection)
                {
                    // A new Camera is created on every Projection-space frame; the stored overlay
                    // camera is kept for later ScreenWithAspect frames.
                    renderCamera = new Camera(camera.Properties, "");

                    // The custom view scales x by the aspect ratio (for example 1.78 at 1920x1080)
                    // and leaves y and z unchanged.
                    renderCamera.SetCustomView(
                        SharpDX.Matrix.Scaling(((float)width) / height, 1.0f, 1.0f));
                }

                // Overlays draw in the Alpha phase onto the target that holds the latest result.
                var overlayPass = new LayerRenderPass(
                    graphicsDevice, overlayFrameBuffer, RenderPhaseType.Alpha, renderCamera,
                    renderData.overlayLayers);

                overlayPass.Apply(graphicsDevice.GraphicsContext, layerContext);
            }


            // Clean & Unbind
            cameraBinder.End(graphicsDevice.GraphicsContext, layerContext, camera);

            // Cleared so that the layer context stops referring to this frame's depth view once
            // the frame ends.
            layerContext.DepthReadView = null;

            graphicsDevice.CommandEncoder.PopGroup();

            return resultView;
        }

        /// <summary>
        /// Disposes only the frame buffer, and the next RenderScene call recreates it.
        /// </summary>
        public void ReleaseResources()
        {
            Utilities.SafeDispose(ref frameBuffer);
        }

        public void Dispose()
        {
            ReleaseResources();

            Utilities.SafeDispose(ref layerContext);
            Utilities.SafeDispose(ref lightProcessor);
        }


        /// <summary>
        /// Depth and stencil come from the current frame buffer, and any other kind returns null.
        /// </summary>
        public Texture2dReadView GetTexture(SceneTextureKind kind)
        {
            if (kind == SceneTextureKind.Depth)
                return frameBuffer.DepthReadView;

            if (kind == SceneTextureKind.Stencil)
                return frameBuffer.StencilReadView;

            return null;
        }
    }
}
