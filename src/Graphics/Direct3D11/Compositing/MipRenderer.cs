/*
 * Copies a texture into a mip-mapped render target of the requested size and builds the mip chain
 * from it. SetProperties records the input and creates or replaces the target; the copy is drawn
 * with the blit pipeline and a point-clamp sampler. Process does this on a context it is handed,
 * as FastPixelizeOrBlurEffect's queued command uses it, while Apply does the same at once on the
 * device's own context and returns the target's shader view.
 */
namespace SeldaVik.Graphics.Direct3D11.Compositing
{
    using SeldaVik.Core.Graphics;
    using System;
    using System.Runtime.InteropServices;
    using SharpDX.Direct3D;
    using SharpDX;

    [ComVisible(false)]
    public class MipRenderer : IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private MipTargetResource mipTargetResource;
        private FrameBufferView frameBuffer;
        private PipelineState pipelineState;
        private Texture2dReadView readView;
        private BlitShaders blitShaders;

        /// <summary>
        /// Valid only once SetProperties or Apply has created the target; it is the same view Apply
        /// returns.
        /// </summary>
        public Texture2dReadView Result { get { return this.mipTargetResource.ShaderView; } }

        public MipRenderer(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException("graphicsDevice");
            }

            this.graphicsDevice = graphicsDevice;
            this.blitShaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection(
                () => new BlitShaders(this.graphicsDevice),
                SchaderCollectionStorage.Default);

            // The blit pipeline is built once here and reused for every copy.
            this.pipelineState = this.blitShaders.BlitTexture();
        }

        public void SetProperties(Texture2dReadView input, Size2? outputSize = null)
        {
            this.readView = input;
            // With no size given the target matches the input, so a 1024 by 512 input makes a 1024
            // by 512 target.
            outputSize = outputSize == null ? input.Size : outputSize;

            // The target is kept while the size stays the same and rebuilt when it changes, for
            // example from 1024 by 512 to 800 by 600, and the frame buffer is recreated with it.
            if (this.mipTargetResource != null && outputSize != this.mipTargetResource.Size)
            {
                this.mipTargetResource.Dispose();
                this.mipTargetResource = null;
            }

            if (this.mipTargetResource == null)
            {
                this.mipTargetResource = new MipTargetResource(this.graphicsDevice, outputSize.Value);
                this.frameBuffer = new FrameBufferView(this.mipTargetResource.RenderView);
            }
        }

        /// <summary>
        /// Uses the input and frame buffer stored by the last SetProperties, so that call must come
        /// first.
        /// </summary>
        public void Process(Direct3D11GraphicsContext graphicsContext)
        {
            graphicsContext.SetPipelineState(this.pipelineState);
            graphicsContext.AttachNullLayout(PrimitiveTopology.TriangleList);
            graphicsContext.PushFrameBuffer(this.frameBuffer);

            graphicsContext.PushState(this.graphicsDevice.RenderStates.Default);

            graphicsContext.ResourceBindings.AttachTextureReadView(this.readView, 0, ResourceBindingStageFlags.Pixel);
            graphicsContext.ResourceBindings.AttachSampler(this.graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.PointClamp), 0, ResourceBindingStageFlags.Pixel);
            // Draws three vertices with a null layout to copy the input into the target.
            graphicsContext.DrawPoints(3, 0);
            graphicsContext.ResourceBindings.DetachResourceReadView(0, ResourceBindingStageFlags.Pixel);
            graphicsContext.PopFrameBuffer();

            // Mips are built only after the input is detached and the frame buffer popped, and the
            // render state pushed earlier is popped last.
            graphicsContext.BuildMipChain(this.mipTargetResource.ShaderView);
            graphicsContext.PopState();
        }

        public Texture2dReadView Apply(Texture2dReadView input, Size2? outputSize = null)
        {
            if (input == null)
            {
                return null;
            }

            this.SetProperties(input, outputSize);

            var ctx = this.graphicsDevice.GraphicsContext;
            ctx.SetPipelineState(this.pipelineState);
            ctx.AttachNullLayout(PrimitiveTopology.TriangleList);
            ctx.PushFrameBuffer(this.frameBuffer);

            ctx.PushState(this.graphicsDevice.RenderStates.Default);

            ctx.ResourceBindings.AttachTextureReadView(input, 0, ResourceBindingStageFlags.Pixel);
            ctx.ResourceBindings.AttachSampler(this.graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.PointClamp), 0, ResourceBindingStageFlags.Pixel);
            ctx.DrawPoints(3, 0);
            ctx.ResourceBindings.DetachResourceReadView(0, ResourceBindingStageFlags.Pixel);
            ctx.PopFrameBuffer();

            ctx.BuildMipChain(this.mipTargetResource.ShaderView);
            ctx.PopState();

            return this.mipTargetResource.ShaderView;
        }

        public void Dispose()
        {
            this.graphicsDevice.ShaderCollectionFactory.Release(this.blitShaders);
            SeldaVik.Core.Utilities.SafeDispose(ref this.mipTargetResource);
        }
    }
}
