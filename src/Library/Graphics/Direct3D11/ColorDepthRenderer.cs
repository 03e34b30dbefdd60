/*
 * Renders a spread of layers into offscreen textures and returns them as read views.
 * ColorDepthRenderer draws into a color target and a linear-depth target with a shared depth
 * buffer, and CubeMapRenderer draws the same layers once per face of a cube map. Both create their
 * GPU resources on first use and rebuild them when the requested size changes. Each frame they
 * enqueue a prepare delegate, the layers' own commands, and an end delegate on the device's
 * command encoder. Local variables captured by these delegates carry state from the prepare step
 * to the end step.
 */
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Graphics.Lights;
using SeldaVik.Core.Input;
using SeldaVik.Core.Maths;
using Utilities = SeldaVik.Core.Utilities;
using SeldaVik.Runtime;
using fi = SeldaVik;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    [ComVisible(false)]
    public class ColorDepthRenderer : IDisposable
    {
        /// <summary>
        /// When set, the size of the attached control replaces the width and height inputs in
        /// Render.
        /// </summary>
        private IFlareControlState controlState;

        [EventSink]
        public IFlareControlState Control
        {
            set
            {
                this.controlState = value;
            }
        }


        private Direct3D11GraphicsDevice graphicsDevice;
        /// <summary>
        /// Owned layer context, passed to every layer this renderer draws, and disposed in Dispose.
        /// </summary>
        private RenderLayerContext layerContext;
        private RenderTargetWithReadView colorView;
        private RenderTargetWithReadView linearDepthView;
        private DepthBufferWithReadView depthBufferView;
        private FrameBufferView frameBuffer;
        /// <summary>
        /// Used whenever no camera is supplied; its aspect ratio is rewritten on every pass.
        /// </summary>
        private Camera defaultCamera = new Camera();
        

        public ColorDepthRenderer(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null) 
                throw new ArgumentNullException("graphicsDevice");


            this.graphicsDevice = graphicsDevice;
            this.layerContext = new RenderLayerContext(this.graphicsDevice, this.graphicsDevice.GraphicsContext);
        }

        /// <summary>
        /// Sizes and allocates the targets, then enqueues setup, the layers and teardown in that
        /// order. Camera push and frame-buffer push happen in the first delegate, and their pops
        /// happen in the last one.
        /// </summary>
        private void Render(Spread<RenderLayerItem> renderLayers, Color4 clearColor, int width, int height, bool autoAspect, Camera camera)
        {
            // The control size is truncated to int, so an attached control measuring 800.6 by 600
            // renders at 800 by 600 and ignores the 1280 by 720 inputs.
            width = this.controlState == null ? width : (int)this.controlState.AttachedControl.Size.Width;
            height = this.controlState == null ? height : (int)this.controlState.AttachedControl.Size.Height;

            if (this.colorView != null) {
                // Any change in width or height drops every target, and the block below then
                // rebuilds them at the new size.
                if (this.colorView.ReadView.Size.Width != width || this.colorView.ReadView.Size.Height != height) {
                    this.ReleaseResources();
                }
            }
            if (this.colorView == null)
            {
                Size2 size = new Size2(width, height);
                // Color target in 8-bit RGBA; its read view is what Render2 returns.
                using (RenderTarget2d target = this.graphicsDevice.ResourceFactory.CreateRenderTarget(size, Format.R8G8B8A8_UNorm, generateMips: false, sampleCount: MsaaSampleCount.One, allowUavAccess: false))
                    this.colorView = RenderTargetWithReadView.FromRenderTarget(target);

                // Single-channel float target that receives linear depth and is returned as the
                // depth output.
                using (RenderTarget2d target2 = this.graphicsDevice.ResourceFactory.CreateRenderTarget(size, Format.R32_Float, generateMips: false, sampleCount: MsaaSampleCount.One, allowUavAccess: false))
                    this.linearDepthView = RenderTargetWithReadView.FromRenderTarget(target2);

                // The depth-stencil buffer is created from the color target's parent texture in
                // d24s8, so it is rebuilt whenever the color target is.
                using (DepthStencil2d depthBuffer = DepthStencil2d.FromTextureReadWrite(this.colorView.ReadView.ParentTexture, this.graphicsDevice.ResourceFactory.ResourceTracker, TypelessDepthFormat.d24s8))
                    this.depthBufferView = DepthBufferWithReadView.FromDepthStencil(depthBuffer, DepthFormat.d24s8);

                // One frame buffer binds the depth view with two render views, color first and
                // linear depth second.
                this.frameBuffer = FrameBufferView.FromDepthAndRenderViews(this.depthBufferView.DepthView, colorView.RenderView, linearDepthView.RenderView);
            }

            // These are captured by both delegates: the prepare step fills them, and the end step
            // reads them to put the camera's aspect ratio back.
            bool restoreAspect = false;
            float aspect = 1.0f;

            this.graphicsDevice.CommandEncoder.EnqueueRenderCommandDelegate("Prepare texture Renderer", ctx =>
            {
                this.layerContext.AttachBuffers(ctx);
                this.layerContext.SetFrameBufferSize(ctx, new Size2(width, height));
                this.layerContext.RenderView = this.colorView.RenderView;
                if (camera != null)
                {
                    // The ratio is overridden only when both autoAspect and the camera's own
                    // AutoAspectRatio are true.
                    if (autoAspect == true && camera.AutoAspectRatio)
                    {
                        // Saved before assignment, so the end pass writes back the camera's
                        // previous ratio.
                        aspect = camera.AspectRatio;
                        // The float cast prevents integer division; 1280 by 720 gives about 1.778,
                        // where integer division would give 1.
                        camera.AspectRatio = (float) width / height;
                        restoreAspect = true;
                    }
                    this.layerContext.PushCamera(ctx, camera);
                }
                else
                {
                    // The default camera is pushed here and, like a supplied camera, popped in
                    // the end pass.
                    defaultCamera.AspectRatio = autoAspect ? ((float)width / height) : 1.0f;
                    this.layerContext.PushCamera(ctx, this.defaultCamera);
                }

                // The frame buffer is pushed after the camera and popped before it in the end
                // pass, so the two stacks unwind in reverse order.
                ctx.PushFrameBuffer(this.frameBuffer);
                // Depth is cleared to 1.0 with stencil 0 so that any drawn fragment passes a
                // less-than depth test.
                ctx.ClearDepth(this.depthBufferView.DepthView, 1.0f, 0);
                ctx.ClearRenderTarget(this.colorView.RenderView, clearColor);
                // Linear depth starts at zero wherever no layer draws.
                ctx.ClearRenderTarget(this.linearDepthView.RenderView, new Color4(0.0f, 0.0f, 0.0f, 0.0f));
            });

            this.graphicsDevice.CommandEncoder.PushGroupNameOnly("Render Texture - Layers");
            // Layer commands are enqueued between the two delegates, so they run with this frame
            // buffer and camera bound.
            renderLayers.RenderAll(this.graphicsDevice.CommandEncoder, this.layerContext);
            this.graphicsDevice.CommandEncoder.PopGroup();

            this.graphicsDevice.CommandEncoder.EnqueueRenderCommandDelegate("End Pass", ctx =>
            {
                ctx.PopFrameBuffer();
                this.layerContext.PopCamera(ctx);
                if (camera != null)
                {
                    // restoreAspect is true only when the prepare step overwrote the ratio, so
                    // cameras that were not changed keep their own value.
                    if (restoreAspect == true)
                    {
                        camera.AspectRatio = aspect;
                    }
                }
            });
        }

        [Metadata("flt.library.graphics.direct3d11.renderers.colordepth", "ColorDepth", "Direct3D11", SubCategory = "RenderLayers", Author = "daldetro", Help = "")]
        [Operator]
        [Content("Output", ContentAttributeType.Texture)]

        public Texture2dReadView Render2(Spread<RenderLayerItem> renderLayers, 
                                        [Default(0.0f, 0.0f, 0.0f, 1.0f)] Color4 clearColor,
                                        [Default(true)]bool enableDepth,
                                        [Default(1280)] int width,
                                        [Default(720)]  int height,
                                        [Default(true)] bool autoAspect,
                                        Camera camera, out Texture2dReadView depthView)
        {
            this.Render(renderLayers, clearColor, width, height, autoAspect, camera);

            // Both returned views belong to this instance and are replaced whenever the size
            // changes.
            depthView = this.linearDepthView.ReadView;
            return this.colorView.ReadView;
        }

        /// <summary>
        /// Render treats a null colorView as the signal to rebuild all targets.
        /// </summary>
        private void ReleaseResources()
        {
            Utilities.SafeDispose(ref this.colorView);
            Utilities.SafeDispose(ref this.depthBufferView);
            Utilities.SafeDispose(ref this.linearDepthView);
        }

        public void Dispose()
        {
            this.ReleaseResources();
            Utilities.SafeDispose(ref this.layerContext);
        }
    }



    /// <summary>
    /// Renders the layers into the six faces of a cube map, lit by the supplied lights culled
    /// against each face, and exposes the whole cube through one read view.
    /// </summary>
    [ServiceImporter]
    [ComVisible(false)]
    public class CubeMapRenderer : IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private RenderLayerContext layerContext;
        private Camera defaultCamera = new Camera();
        private SeldaVik.Graphics.Direct3D11.SceneRenderer.SceneLightProcessor lightProcessor;
        /// <summary>
        /// Per-face color and depth views, filled once by AquireSliceRenderViews and indexed by
        /// face number.
        /// </summary>
        private Texture2dRenderView[] renderViews = new Texture2dRenderView[6];
        private Texture2dDepthView[] depthViews = new Texture2dDepthView[6];
        private RenderTargetCube cubeTarget;
        private DepthStencilCube cubeDepth;
        private Texture2dReadView readView;
        private FrameBufferView frameBuffer;

        public CubeMapRenderer(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;
            this.layerContext = new RenderLayerContext(this.graphicsDevice, this.graphicsDevice.GraphicsContext);
            this.lightProcessor = new SeldaVik.Graphics.Direct3D11.SceneRenderer.SceneLightProcessor(graphicsDevice);
        }

        private void Render(Spread<RenderLayerItem> renderLayers, Color4 clearColor, bool enableDepth, bool allowDepthRead, int width, [DataCollector] IReadOnlyList<Light> lights, Format format, MsaaSampleCount sampleCount, Camera camera)
        {
            // Without a camera, the cube is centred on Camera.Default's position and uses its near
            // and far planes.
            if (camera == null) 
                camera = Camera.Default;

            // Only a change of width triggers recreation; a different format keeps the existing
            // target.
            if (this.cubeTarget != null && this.cubeTarget.Size != width)
            {
                ReleaseResources();
            }

            
            if (this.cubeTarget == null)
            {
                this.cubeTarget = this.graphicsDevice.ResourceFactory.CreateRenderTargetCube(width, format, true);
                // The depth cube is created from the color cube texture, so the two are built and
                // released together.
                this.cubeDepth = DepthStencilCube.FromTextureReadWrite((Texture2D)this.cubeTarget, graphicsDevice.ResourceFactory.ResourceTracker, TypelessDepthFormat.d24s8);
                this.cubeDepth.AquireSliceRenderViews(this.depthViews);
                this.cubeTarget.AquireSliceRenderViews(this.renderViews);
                // This read view is the value RenderToTexture returns, and the mip chain is built
                // on it after all faces are drawn.
                this.readView = this.cubeTarget.AcquireReadView();
            }

            
            // One camera is shared by all six prepare delegates, and each delegate rewrites its
            // view and projection when it runs, before pushing it.
            Camera sliceCamera = new Camera();
            // Created on the first iteration and reused by the other five end passes, since it
            // captures nothing that depends on the face.
            GraphicsCommandDelegate drawDelegate = null;

            // A per-iteration copy of the loop variable is captured by the queued lambda, so face
            // i uses index i.
            for (int face = 0; face < 6; ++face)
            {
                int i = face;
                // Prepare Graphics
                this.graphicsDevice.CommandEncoder.EnqueueRenderCommandDelegate("Prepare texture Renderer " + i.ToString(), ctx =>
                {
                    
                    // Only the camera's position, near plane and far plane are used; its
                    // orientation does not affect the faces.
                    sliceCamera.SetCustomView(CubeMapTransforms.LookatLH(camera.Position, i));
                    sliceCamera.SetCustomProjection(CubeMapTransforms.ProjectionLH(camera.NearPlane, camera.FarPlane), camera.NearPlane, camera.FarPlane);

                    // The frame buffer field is rebuilt for each face from that face's depth and
                    // color views.
                    this.frameBuffer = FrameBufferView.FromDepthAndRenderViews(depthViews[i], renderViews[i]);

                    this.layerContext.AttachBuffers(ctx);
                    this.layerContext.SetFrameBufferSize(ctx, new Size2(width, width));
                    this.layerContext.RenderView = this.renderViews[i];
                    this.layerContext.PushCamera(ctx, sliceCamera);

                    // Lights are culled against each face's frustum separately, so one face's list
                    // can differ from another's.
                    this.lightProcessor.ApplyCulledLights(lights, sliceCamera.Frustum);
                    this.lightProcessor.Attach(ctx);
                    this.lightProcessor.Write(ctx);

                    // Environment and irradiance maps are unbound from the pixel stage so that no
                    // such map stays bound for reading while the faces are drawn.
                    ctx.ResourceBindings.DetachResourceReadView(ConstantSlots.EnvironmentMapTextureSlot, ResourceBindingStageFlags.Pixel);
                    ctx.ResourceBindings.DetachResourceReadView(ConstantSlots.IrradianceMapTextureSlot, ResourceBindingStageFlags.Pixel);

                    ctx.ClearRenderTarget(this.renderViews[i], clearColor);
                    ctx.ClearDepth(this.depthViews[i], 1.0f, 0);

                    ctx.PushFrameBuffer(this.frameBuffer);
                });

                // The render phase is set on the layer context before the layers enqueue their
                // commands.
                this.layerContext.RenderPhase = RenderPhaseType.Forward;
                this.graphicsDevice.CommandEncoder.PushGroupNameOnly("Render Texture - Layers");
                renderLayers.RenderAll(this.graphicsDevice.CommandEncoder, this.layerContext);
                this.graphicsDevice.CommandEncoder.PopGroup();

                this.graphicsDevice.CommandEncoder.EnqueueRenderCommandDelegate("End Pass " + i.ToString(), drawDelegate ?? (drawDelegate = ctx =>
                {
                    ctx.PopFrameBuffer();
                    this.layerContext.PopCamera(ctx);

                }));
            }


            // Runs once after all six faces. It builds mips on the whole cube and detaches the
            // light processor that each face attached.
            this.graphicsDevice.CommandEncoder.EnqueueRenderCommandDelegate("Mip chain ", ctx =>
            {
                this.graphicsDevice.GraphicsContext.BuildMipChain(this.readView);
                this.lightProcessor.Detach(ctx);
            });
        }

        [Metadata("flt.library.graphics.direct3d11.renderers.cubemapRenderer", "RenderCube", "Direct3D11", SubCategory = "RenderLayers", Author = "daldetro", Help = "")]
        [Operator]
        [Content("Output", ContentAttributeType.Texture)]
      
        
        public Texture2dReadView RenderToTexture(Spread<RenderLayerItem> renderLayers, 
                                        [Default(0.0f, 0.0f, 0.0f, 1.0f)] Color4 clearColor,
                                        [Default(true)]bool enableDepth,
                                        [Default(512)] int width,
                                        [DataCollector] IReadOnlyList<Light> lights,
                                        [Default(Format.R8G8B8A8_UNorm)] Format format,
                                        [Default(MsaaSampleCount.One)] MsaaSampleCount sampleCount,Camera camera)
        {
            // enableDepth, sampleCount and a false depth-read flag are passed through as they
            // stand.
            this.Render(renderLayers, clearColor, enableDepth, false, width, lights, format, sampleCount, camera);

            return this.readView;

        }



        /// <summary>
        /// Both view arrays are disposed along with the cube resources, and Render refills them on
        /// the next rebuild.
        /// </summary>
        private void ReleaseResources()
        {
            Utilities.SafeDispose(ref this.cubeTarget);
            Utilities.SafeDispose(ref this.cubeDepth);
            Utilities.SafeDispose(ref this.readView);

            Utilities.SafeDisposeAll(this.renderViews);
            Utilities.SafeDisposeAll(this.depthViews);
        }

        public void Dispose()
        {
            ReleaseResources();
            Utilities.SafeDispose(ref this.layerContext);
            Utilities.SafeDispose(ref this.lightProcessor);
        }
    }
}
