/*
 * Renders bokeh sprites in two GPU passes linked by an append buffer that each Apply locks from
 * the resource cache. The first draw reads scene color, linear depth and circle of confusion and
 * appends sprite records to that buffer. Its counter is then copied into an indirect-argument
 * buffer, and the second draw emits that many points with the sprite pipeline and bokeh texture
 * into the output. Depth and circle of confusion come from shared resources that
 * DepthOfFieldUnit.Apply registers, so that unit has to run earlier in the same chain.
 */
using System;
using System.Runtime.InteropServices;
using SeldaVik.Core.Graphics;
using SharpDX;
using SharpDX.Direct3D;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    [ComVisible(false)]
    public partial class BokehUnit : IScenePostProcessorUnit, IDisposable
    {
        /// <summary>
        /// Written as-is into the constant buffer, so field order and types have to match the
        /// shader's constant buffer layout.
        /// </summary>
        private struct cbuffer
        {
            public Vector2 InvTextureSize;
            public float MinBlur;
            public float MinBright;
            public float MaxRadius;
            public float ColorFallOff;
            public float DepthCutOff;
        }

        /// <summary>
        /// Copied into the shader constants on every Apply, so edits take effect from the next
        /// frame.
        /// </summary>
        public class Properties
        {
            public float MinBlur;
            public float MinBright;
            public float MaxRadius;
            public float ColorFallOff;
            public float DepthCutOff;

            public Texture2dReadView BokehTexture;
        }

        private Direct3D11GraphicsDevice graphicsDevice;
        private DynamicConstantBuffer constantBuffer;
        private BokehShaders shaders;
        private RenderState renderState;
        private WriteableRawBuffer argumentBuffer;
        private ScenePostProcessorUnitDescriptor descriptor;

        public ScenePostProcessorUnitDescriptor Descriptor
        {
            get { return this.descriptor; }
        }

        public BokehUnit.Properties EffectProperties { get; private set; }

        public string Name
        {
            get { return "Bokeh"; }
        }

        public void Apply(IScenePostProcessorContext processorContext, Texture2dReadView input, FrameBufferView outputFrameBuffer)
        {
            var graphicsContext = processorContext.GraphicsContext;

            // InvTextureSize is one texel in UV units, e.g. a 1920x1080 input gives about
            // (0.000521, 0.000926); a zero width or height yields infinity rather than an
            // exception, since the division is done in float.
            var parameterBuffer = new BokehUnit.cbuffer
            {
                ColorFallOff = this.EffectProperties.ColorFallOff,
                DepthCutOff = this.EffectProperties.DepthCutOff,
                InvTextureSize = new Vector2(1.0f / input.Size.Width, 1.0f / input.Size.Height),
                MaxRadius = this.EffectProperties.MaxRadius,
                MinBlur = this.EffectProperties.MinBlur,
                MinBright = this.EffectProperties.MinBright
            };

            var resourceCache = this.graphicsDevice.ResourceCache;
            WriteableStructuredBufferDesc writeableStructuredBufferDesc = default(WriteableStructuredBufferDesc);
            // One element per input pixel is the most the first pass could append, e.g. 1920x1080
            // reserves 2,073,600 elements; ElementSize is the byte stride of each record and has
            // to equal the shader's record size.
            writeableStructuredBufferDesc.ElementCount = input.Size.Width * input.Size.Height;
            writeableStructuredBufferDesc.ElementSize = 28;
            writeableStructuredBufferDesc.WriteViewOption = StructuredBufferWriteViewOption.Append;
            var readAppendBuffer = resourceCache.LockWriteableStructuredBuffer(writeableStructuredBufferDesc);

            graphicsContext.WriteConstantBuffer(this.constantBuffer, ref parameterBuffer);

            graphicsContext.AttachNullLayout(PrimitiveTopology.TriangleList);
            graphicsContext.ResourceBindings.AttachConstantBuffer(this.constantBuffer, 0, ResourceBindingStageFlags.AllPipeline);
            graphicsContext.ResourceBindings.AttachSampler(
                this.graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.PointClamp), 0, ResourceBindingStageFlags.Pixel);
            graphicsContext.ResourceBindings.AttachSampler(
                this.graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearClamp), 1, ResourceBindingStageFlags.Pixel);

            // Binds the output render target and the append view in one SharpDX call; the initial
            // count of 0 resets the hidden append counter, so only sprites appended in this frame
            // are counted.
            var writeView = readAppendBuffer.Resource.WriteView.View;
            var unorderedAccessViews = new SharpDX.Direct3D11.UnorderedAccessView[1] { writeView };
            var deviceContext = (SharpDX.Direct3D11.DeviceContext)graphicsContext;
            deviceContext.OutputMerger.SetTargets(outputFrameBuffer.RenderTargets[0], 1, unorderedAccessViews, new int[1]);
            deviceContext.Rasterizer.SetViewport(outputFrameBuffer.Viewport);

            graphicsContext.ResourceBindings.AttachTextureReadView(input, 0, ResourceBindingStageFlags.Pixel);
            graphicsContext.ResourceBindings.AttachTextureReadView(
                processorContext.GetSharedResource(ScenePostProcessorSharedResourceKind.LinearDepth), 1, ResourceBindingStageFlags.Pixel);
            graphicsContext.ResourceBindings.AttachTextureReadView(
                processorContext.GetSharedResource(ScenePostProcessorSharedResourceKind.CircleOfConfusion), 2, ResourceBindingStageFlags.Pixel);

            graphicsContext.SetPipelineState(this.shaders.GetPipelineState_AppendSprites());
            // Three vertices with no input layout, so the vertex shader has to build positions
            // from the vertex index.
            graphicsContext.DrawPoints(3, 0);

            // Unbinds the append view, because Direct3D 11 does not allow one resource to be bound
            // for writing and for reading at the same time; this has to happen before its read
            // view is bound to the vertex stage below.
            graphicsContext.ResourceBindings.ResetOutputMerger();

            // The counter lands in the first 32-bit word of argumentBuffer, which
            // DrawInstancedIndirect reads as the vertex count per instance; e.g. 5,000 appended
            // sprites draw 5,000 points with no CPU readback.
            graphicsContext.CopyStructureCount(readAppendBuffer.Resource.WriteView, this.argumentBuffer, 0);

            graphicsContext.PushFrameBuffer(outputFrameBuffer);

            graphicsContext.AttachNullLayout(PrimitiveTopology.PointList);
            graphicsContext.PushState(this.renderState);
            graphicsContext.SetPipelineState(this.shaders.GetPipelineState_RenderSprites());
            graphicsContext.ResourceBindings.AttachBufferReadView(readAppendBuffer.Resource.ReadView, 0, ResourceBindingStageFlags.Vertex);
            graphicsContext.ResourceBindings.AttachTextureReadView(this.EffectProperties.BokehTexture, 0, ResourceBindingStageFlags.Pixel);
            graphicsContext.DrawInstancedIndirect(this.argumentBuffer, 0);

            graphicsContext.PopFrameBuffer();
            graphicsContext.PopState();

            graphicsContext.ResourceBindings.DetachResourceReadView(0, ResourceBindingStageFlags.Vertex);
            graphicsContext.ResourceBindings.DetachResourceReadViews(0, 3, ResourceBindingStageFlags.Pixel);

            // Returned to the cache only after both draws are recorded, since the indirect draw
            // still reads from it.
            readAppendBuffer.Unlock();
        }

        private void ApplyBlurPass(Direct3D11GraphicsContext context, FrameBufferView frameBuffer, Texture2dReadView readView)
        {
            context.PushFrameBuffer(frameBuffer);
            context.ResourceBindings.AttachTextureReadView(readView, 0, ResourceBindingStageFlags.Pixel);
            context.DrawPoints(3, 0);
            context.PopFrameBuffer();
        }

        /// <summary>
        /// The append buffer is not disposed here, because each Apply locks and unlocks its own
        /// from the resource cache.
        /// </summary>
        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref this.constantBuffer);
            SeldaVik.Core.Utilities.SafeDispose(ref this.argumentBuffer);
            this.graphicsDevice.ShaderCollectionFactory.Release(this.shaders);
        }
    }
}
