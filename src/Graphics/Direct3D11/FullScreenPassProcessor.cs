/*
 * Runs full-screen pixel passes into a render target it owns, whose result is exposed through
 * ReadView. SetInput creates or resizes that target. Prepare binds it as the frame buffer with a
 * 2D render state and no vertex layout, then attaches the input textures to pixel slots. End
 * detaches them and pops what Prepare pushed. Calls go SetInput, then Prepare, the draw, then End;
 * Clear and Prepare depend on SetInput having created the target.
 */
namespace SeldaVik.Graphics.Direct3D11
{
    using System;
    using System.Runtime.InteropServices;
    using SeldaVik.Core;
    using SeldaVik.Core.Graphics;
    using SharpDX;
    using SharpDX.Direct3D;

    [ComVisible(false)]
    public class FullScreenPassProcessor : IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;

        private Texture2dRenderView renderView;
        private Texture2dReadView readView;

        private FrameBufferView frameBuffer;
        private RenderState renderState;

        public Texture2dReadView ReadView { get { return this.readView; } }

        public FullScreenPassProcessor(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;

            // well ... the RenderStatePreset.Solid2d is a good fit
            this.renderState = graphicsDevice.RenderStates.Combined.GetState(RenderStatePreset.Solid2d);
        }

        public void Clear(Direct3D11GraphicsContext graphicsContext, Color4 color)
        {
            graphicsContext.ClearRenderTarget(this.renderView, ref color);
        }

        /// <summary>
        /// The target size defaults to the input's size. Only a size change recreates the target:
        /// going from 1920x1080 to 1280x720 disposes both views and creates new ones, while an
        /// equal size keeps the existing target.
        /// </summary>
        public void SetInput(Texture2dReadView inputView, SharpDX.DXGI.Format outputFormat = SharpDX.DXGI.Format.R8G8B8A8_UNorm, Size2? outputSize = null)
        {
            Size2? finalOutputSize = outputSize ?? inputView.Size;

            if (this.renderView != null)
            {
                if (finalOutputSize != this.renderView.Size)
                {
                    this.renderView.Dispose();
                    this.readView.Dispose();
                    this.readView = null;
                    this.renderView = null;
                }
            }

            if (this.renderView == null)
            {
                // The views are acquired before rt is disposed at the end of the using block;
                // after that the class holds only the views and a frame buffer over the render
                // view.
                using (var rt = this.graphicsDevice.ResourceFactory.CreateRenderTarget(finalOutputSize.Value, outputFormat, false, MsaaSampleCount.One, false))
                {
                    this.readView = rt.AcquireReadView();
                    this.renderView = rt.AcquireRenderView();
                    this.frameBuffer = new FrameBufferView(this.renderView);
                }
            }
        }

        /// <summary>
        /// Input i is bound to pixel-shader slot i, so the shader's texture registers follow the
        /// array order.
        /// </summary>
        public void Prepare(Direct3D11GraphicsContext graphicsContext, params Texture2dReadView[] inputView)
        {
            // this is a full screen pass, as such, no vertex buffer, please
            graphicsContext.AttachNullLayout(PrimitiveTopology.TriangleList);

            // we need to set the render targets
            graphicsContext.PushFrameBuffer(this.frameBuffer);

            // we need a solid state for the 2d stuff
            // well ... the RenderStatePreset.Solid2d is a good fit
            graphicsContext.PushState(this.renderState);

            // and ... attach the inputs
            for (int i = 0; i < inputView.Length; i++)
            {
                graphicsContext.ResourceBindings.AttachTextureReadView(
                    inputView[i],
                    i,
                    ResourceBindingStageFlags.Pixel);
            }
        }

        /// <summary>
        /// viewCount should equal the number of inputs given to Prepare so that every attached slot
        /// is detached; the two pops undo Prepare's pushes.
        /// </summary>
        public void End(Direct3D11GraphicsContext graphicsContext, int viewCount)
        {
            for (int i = 0; i < viewCount; i++)
            {
                graphicsContext.ResourceBindings.DetachResourceReadView(
                    slot: i,
                    stageFlags: ResourceBindingStageFlags.Pixel);
            }

            graphicsContext.PopFrameBuffer();
            graphicsContext.PopState();
        }

        /// <summary>
        /// Setting the views to null makes repeated calls harmless, and a later SetInput would
        /// create a new target.
        /// </summary>
        public void Dispose()
        {
            if (this.readView != null)
            {
                this.readView.Dispose();
                this.readView = null;
            }

            if (this.renderView != null)
            {
                this.renderView.Dispose();
                this.renderView = null;
            }
        }
    }
}
