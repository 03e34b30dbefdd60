/*
 * Computes linear depth and circle of confusion from the scene depth and then blurs the input
 * color using them. A first draw writes both values at once into two single-channel float render
 * targets locked from the resource cache. Those targets are registered on the processor context as
 * shared resources, so later units such as BokehUnit can read them. The blur then runs either in
 * one pass straight into the output or in two passes through an intermediate target of the input's
 * format, with both passes using the same pipeline state and constants.
 */
using System;
using System.Runtime.InteropServices;
using SeldaVik.Core.Graphics;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.DXGI;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    [ComVisible(false)]
    public class DepthOfFieldUnit : IScenePostProcessorUnit, IDisposable
    {
        /// <summary>
        /// Defaults to a two-pass blur with blurSize 9; blurSize goes into the Z component of the
        /// shader constants.
        /// </summary>
        public class Properties
        {
            public bool UseTwoPass = true;
            public float blurSize = 9f;
        }

        private Direct3D11GraphicsDevice graphicsDevice;
        private DynamicConstantBuffer constantBuffer;
        private DepthOfFieldShaders dofShaders;
        private LinearDepthCOCShaders linDepthCocShaders;
        private ScenePostProcessorUnitDescriptor descriptor;

        public ScenePostProcessorUnitDescriptor Descriptor
        {
            get { return this.descriptor; }
        }

        public DepthOfFieldUnit.Properties EffectProperties { get; private set; }

        public string Name
        {
            get { return "Depth Of Field"; }
        }

        /// <summary>
        /// Throws for a null device before creating anything, then creates a four-float constant
        /// buffer and both shader collections; Kind DepthOfField identifies the unit to the
        /// post-processor.
        /// </summary>
        public DepthOfFieldUnit(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException("graphicsDevice");
            }
            this.graphicsDevice = graphicsDevice;
            this.constantBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Vector4>();
            this.linDepthCocShaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection(() => new LinearDepthCOCShaders(this.graphicsDevice), SchaderCollectionStorage.Default);
            this.dofShaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection(() => new DepthOfFieldShaders(this.graphicsDevice), SchaderCollectionStorage.Default);
            this.descriptor = new ScenePostProcessorUnitDescriptor();
            this.EffectProperties = new DepthOfFieldUnit.Properties();
            this.descriptor.Kind = ScenePostProcessorKind.DepthOfField;
        }

        public void Apply(IScenePostProcessorContext processorContext, Texture2dReadView input, FrameBufferView outputFrameBuffer)
        {
            var graphicsContext = processorContext.GraphicsContext;
            graphicsContext.AttachNullLayout(PrimitiveTopology.TriangleList);
            graphicsContext.ResourceBindings.AttachConstantBuffer(this.constantBuffer, 0, ResourceBindingStageFlags.Pixel);

            var resourceCache = this.graphicsDevice.ResourceCache;
            var readView = input;
            // Linear depth and circle of confusion each take one 32-bit float per pixel at the
            // input's size; the same description is locked twice, giving one target for each
            // value.
            RenderTargetDesc renderTargetDesc = default(RenderTargetDesc);
            renderTargetDesc.Format = Format.R32_Float;
            renderTargetDesc.MipChain = false;
            renderTargetDesc.Size = input.Size;
            var cocDepthRt1Entry = resourceCache.LockRenderTarget(renderTargetDesc);
            var cocDepthRt2Entry = resourceCache.LockRenderTarget(renderTargetDesc);

            graphicsContext.ResourceBindings.AttachSampler(
                this.graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.PointClamp), 0, ResourceBindingStageFlags.Pixel);
            graphicsContext.ResourceBindings.AttachSampler(
                this.graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearClamp), 1, ResourceBindingStageFlags.Pixel);

            // The two targets are bound together so a single draw writes linear depth to the first
            // and circle of confusion to the second; the raw scene depth at pixel slot 0 is that
            // draw's only texture input.
            graphicsContext.PushFrameBuffer(FrameBufferView.FromRenderViews(new Texture2dRenderView[2]
            {
                cocDepthRt1Entry.Resource.RenderView,
                cocDepthRt2Entry.Resource.RenderView
            }));
            graphicsContext.ResourceBindings.AttachTextureReadView(processorContext.DepthTexture, 0, ResourceBindingStageFlags.Pixel);

            graphicsContext.SetPipelineState(this.linDepthCocShaders.GetPipelineState(LinearDepthCOCShaders.LinearDepthCOCMode.DepthCocSOA));
            graphicsContext.DrawPoints(3, 0);

            graphicsContext.PopFrameBuffer();

            // These entries are handed to the context instead of being unlocked in this method, so
            // they stay available to units that run after this one.
            processorContext.RegisterSharedResource(ScenePostProcessorSharedResourceKind.LinearDepth, cocDepthRt1Entry);
            processorContext.RegisterSharedResource(ScenePostProcessorSharedResourceKind.CircleOfConfusion, cocDepthRt2Entry);

            graphicsContext.SetPipelineState(this.dofShaders.GetPipelineState());
            // X and Y hold the input size in pixels, not its inverse, e.g. (1920, 1080, 9, 1) with
            // the default blurSize.
            var parameterBuffer = new Vector4
            {
                X = input.Size.Width,
                Y = input.Size.Height,
                Z = this.EffectProperties.blurSize,
                W = 1.0f
            };
            graphicsContext.WriteConstantBuffer(this.constantBuffer, ref parameterBuffer);
            // Slots 1 and 2 stay bound through every blur pass, while ApplyBlurPass rebinds slot 0
            // with that pass's color source.
            graphicsContext.ResourceBindings.AttachTextureReadView(cocDepthRt1Entry.Resource.ReadView, 1, ResourceBindingStageFlags.Pixel);
            graphicsContext.ResourceBindings.AttachTextureReadView(cocDepthRt2Entry.Resource.ReadView, 2, ResourceBindingStageFlags.Pixel);

            if (this.EffectProperties.UseTwoPass)
            {
                // The intermediate target has the input's format and size; the first pass blurs
                // the input into it, the second blurs it into the output, and it is unlocked only
                // after both draws are recorded.
                RenderTargetDesc renderTargetDesc2 = default(RenderTargetDesc);
                renderTargetDesc2.Format = input.Format;
                renderTargetDesc2.MipChain = false;
                renderTargetDesc2.Size = input.Size;
                var renderTargetWithReadView = resourceCache.LockRenderTarget(renderTargetDesc2);
                this.ApplyBlurPass(graphicsContext, renderTargetWithReadView.Resource.FrameBuffer, readView);
                this.ApplyBlurPass(graphicsContext, outputFrameBuffer, renderTargetWithReadView.Resource.ReadView);
                renderTargetWithReadView.Unlock();
            }
            else
            {
                this.ApplyBlurPass(graphicsContext, outputFrameBuffer, readView);
            }

            graphicsContext.ResourceBindings.DetachResourceReadView(0, ResourceBindingStageFlags.Pixel);
        }

        /// <summary>
        /// Binds the color source at pixel slot 0 and draws three vertices with no input layout
        /// into the pushed target; the pipeline state and constants set earlier in Apply stay
        /// active.
        /// </summary>
        private void ApplyBlurPass(Direct3D11GraphicsContext context, FrameBufferView frameBuffer, Texture2dReadView readView)
        {
            context.PushFrameBuffer(frameBuffer);
            context.ResourceBindings.AttachTextureReadView(readView, 0, ResourceBindingStageFlags.Pixel);
            context.DrawPoints(3, 0);
            context.PopFrameBuffer();
        }

        /// <summary>
        /// Disposes the constant buffer and returns both shader collections to the factory that
        /// created them.
        /// </summary>
        public void Dispose()
        {
            this.constantBuffer.Dispose();
            this.graphicsDevice.ShaderCollectionFactory.Release(this.linDepthCocShaders);
            this.graphicsDevice.ShaderCollectionFactory.Release(this.dofShaders);
        }
    }
}
