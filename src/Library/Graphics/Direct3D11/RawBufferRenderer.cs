/*
 * Renders a spread of layers into a one-row writable raw buffer and returns a read view of it.
 * Apply keeps one buffer with its write and read views, recreating all three when the requested
 * size changes. It then sets the write view on its own layer context and enqueues, in order, an
 * attach command, the layers and a detach command on the device's command encoder. Dispose
 * releases the views, the buffer and the context.
 */
using SharpDX;
using Buffer = SharpDX.Direct3D11.Buffer;
using Utilities = SeldaVik.Core.Utilities;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Maths;
using SeldaVik.Graphics.Direct3D11;
using LayerRenderer = SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Runtime.Attributes;
using System.Runtime.InteropServices;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    [ComVisible(false)]
    public class RawBufferRenderer : System.IDisposable
    {
        Direct3D11GraphicsDevice graphicsDevice;
        /// <summary>
        /// A layer context of its own, created once on the device's graphics context and reused by
        /// every Apply.
        /// </summary>
        LayerRenderer.RenderLayerContext layerContext;

        WriteableRawBuffer rawBuffer;
        RawBufferWriteView writeView;
        RawBufferReadView readView;

        Camera defaultCamera = new Camera();

        public RawBufferRenderer(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new System.ArgumentNullException("graphicsDevice");
            this.graphicsDevice = graphicsDevice;

            layerContext = new LayerRenderer.RenderLayerContext(this.graphicsDevice, this.graphicsDevice.GraphicsContext);
        }

        [Metadata("flt.library.graphics.direct3d11.renderers.rawbufferrenderer", "RenderRawBuffer", "Direct3D11", SubCategory = "RenderLayers", Author = "daldetro", Help = "")]
        [Operator(false)]
        public RawBufferReadView Apply(
            Spread<LayerRenderer.RenderLayerItem> renderLayers,
            int size = 1024 )
        {
            // A non-null write view means a buffer exists; e.g. going from size 1024 to 2048
            // disposes both views and then the buffer they came from.
            if (writeView != null && rawBuffer.Size != size)
            {
                Utilities.SafeDispose(ref writeView);
                Utilities.SafeDispose(ref readView);
                Utilities.SafeDispose(ref rawBuffer);
            }
            // Reached on the first call and after a size change.
            if (writeView == null)
            {
                this.rawBuffer =
                    graphicsDevice.ResourceFactory.CreateWriteableRawBuffer(
                        size,
                        new RawBufferBinding(RawBufferReadFlags.ShaderView, RawBufferWriteMode.UnorderedView),
                        null);
                writeView = this.rawBuffer.AcquireWriteView();
                readView = this.rawBuffer.AcquireReadView();
            }

            // The layers rendered below see this write view through the shared context.
            layerContext.RawBufferWriteView = writeView;

            // The delegate runs later, when the encoder executes; size is captured from this call
            // and the frame buffer is set to size by 1.
            graphicsDevice.CommandEncoder
                .EnqueueRenderCommandDelegate("Render Raw Buffer - Attach ",
                    ctx =>
                    {
                        layerContext.AttachBuffers(ctx);
                        layerContext.SetFrameBufferSize(ctx, new Size2(size, 1));
                        ctx.ResourceBindings.AttachBufferWriteViewCompute(writeView, 0);
                    });

            LayerRenderer.RenderLayerExtensionMethods
                .RenderAll(renderLayers, graphicsDevice.CommandEncoder, layerContext);

            // Enqueued after the layers so compute slot 0 is freed once they have rendered.
            graphicsDevice.CommandEncoder
                .EnqueueRenderCommandDelegate("Render Raw Buffer - Detach",
                   ctx => { ctx.ResourceBindings.DetachWriteViewCompute(0); });

            // The same read view is returned on every call until the size changes.
            return readView;
        }

        public void Dispose()
        {
            Utilities.SafeDispose(ref writeView);
            Utilities.SafeDispose(ref readView);
            Utilities.SafeDispose(ref rawBuffer);
            Utilities.SafeDispose(ref layerContext);
        }
    }

}
