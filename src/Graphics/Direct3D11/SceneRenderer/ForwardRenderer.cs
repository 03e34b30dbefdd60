/*
 * Renders a scene's opaque geometry in forward mode into a frame buffer it owns and rebuilds
 * whenever the target changes. SetTargetBuffer must run before BeginOpaquePass, because the pass
 * reads the buffer's size and clears it. BeginOpaquePass sets the layer phase, binds the buffers,
 * clears them and binds the camera. EndOpaquePass closes the buffer pass, and DetachCamera undoes
 * the camera binding in reverse order.
 */
using System;
using System.Runtime.InteropServices;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SharpDX;
using SharpDX.DXGI;


namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    [ComVisible(false)]
    public class ForwardRenderer
    {
        #region Fields

        Direct3D11GraphicsDevice graphicsDevice = null;
        Direct3D11GraphicsContext graphicsContext = null;

        SceneLightProcessor lightProcessor;

        ScenePostProcessorRegisterContext postProcessorRegister;
        ScenePostProcessorContext postProcessorContext;
        /// <summary>
        /// Null until the first SetTargetBuffer call, yet the read-view properties and the pass
        /// methods use it without a null check.
        /// </summary>
        public ForwardFrameBuffer frameBuffer;

        public Texture2dReadView DepthReadView
        {
            get { return frameBuffer.DepthReadView; }
        }
        public Texture2dReadView OutputView
        {
            get { return frameBuffer.ReadView; }
        }
        #endregion

        /// <summary>
        /// A single binder is reused for every frame, so each Begin in BeginOpaquePass needs a
        /// matching End in DetachCamera.
        /// </summary>
        readonly CameraBinder cameraBinder = new CameraBinder();

        #region Creation

        public ForwardRenderer(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;
            graphicsContext = graphicsDevice.GraphicsContext;

            lightProcessor = new SceneLightProcessor(this.graphicsDevice);

            postProcessorRegister = new ScenePostProcessorRegisterContext();
            postProcessorContext = new ScenePostProcessorContext(this.graphicsDevice);
        }

        #endregion

        #region Operations

        /// <summary>
        /// Recreates the buffer only when size, sample count or format changes. Otherwise the
        /// existing buffer and its views are kept.
        /// </summary>
        public void SetTargetBuffer(Size2 size, MsaaSampleCount sampleCount, Format format)
        {
            if (frameBuffer != null)
            {
                // Any one difference triggers a rebuild. For example, a resize from 1280x720 to
                // 1920x1080 with the same sample count and format still creates a new buffer.
                if (frameBuffer.Size != size ||
                    frameBuffer.SampleCount != sampleCount ||
                    format != frameBuffer.Format)
                {
                    // The old buffer is disposed before the reference is dropped, and setting it
                    // to null lets the check below create the replacement.
                    frameBuffer.Dispose();
                    frameBuffer = null;
                }
            }

            if (frameBuffer == null)
            {
                frameBuffer = new ForwardFrameBuffer(graphicsDevice, size, sampleCount, allowDepthRead: true, format);
            }
        }

        public void BeginOpaquePass(RenderLayerContext layerContext, Camera camera)
        {
            layerContext.RenderPhase = RenderPhaseType.Forward;

            // The size is set before AttachBuffers and the clear, so the layer context describes
            // the buffer it is about to draw into.
            layerContext.SetFrameBufferSize(graphicsContext, frameBuffer.Size);
            layerContext.AttachBuffers(graphicsContext);

            // Clears to black with depth 1, the far plane, so LessEqual tests pass for the first
            // geometry drawn.
            frameBuffer.BeginPass(layerContext.GraphicsContext, clearColor: Color4.Black, clearDepthValue: 1f);


            // The binder receives the frame-buffer size, so an auto aspect ratio follows the
            // target size. DetachCamera must later end this binding.
            cameraBinder.Begin(graphicsContext, layerContext, camera, frameBuffer.Size, camera.AutoAspectRatio);
            layerContext.PushCamera(graphicsContext, camera);
        }

        public void EndOpaquePass(RenderLayerContext layerContext)
        {
            frameBuffer.EndPass(layerContext.GraphicsContext);
        }

        public void DetachCamera(RenderLayerContext layerContext, Camera camera)
        {
            // Pops the camera pushed in BeginOpaquePass before ending the binder, which reverses
            // the order in which the two were set up.
            layerContext.PopCamera(graphicsContext);
            cameraBinder.End(graphicsContext, layerContext, camera);
        }

        public void Dispose()
        {
            // This check lets Dispose run even when SetTargetBuffer was never called.
            if (frameBuffer != null)
                frameBuffer.Dispose();
        }

        #endregion
    }
}
