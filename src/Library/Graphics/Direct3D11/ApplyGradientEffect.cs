/*
 * Maps an input texture through a 1D gradient texture in a single pixel-shader pass. The
 * constructor builds a fixed binding layout: two pixel-stage shader resource slots, one sampler
 * slot and one constant buffer. Prepare fills those slots, stores scale and bias, and picks one of
 * four pipeline states. Apply then writes the constants, binds the table, runs the pass and
 * unbinds. Prepare must run before Apply, because Apply uses only what Prepare stored, and the
 * result is read afterwards through ReadView.
 */
using System;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Compositing;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class ApplyGradientEffect : IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private Gradient1dShaders shaders;
        private DynamicConstantBuffer constantBuffer;
        private SinglePassEffectHolder effectHolder;

        private ResourceBindingTable resourceTable;
        /// <summary>
        /// Holds the scale in X and the bias in Y; it is copied into the constant buffer on every
        /// Apply.
        /// </summary>
        private SharpDX.Vector2 data;
        private PipelineState pipelineState;
        private Texture1dReadView inputGradient;

        private SharpDX.Direct3D11.SamplerState samplerState;

        public Texture2dReadView ReadView { get { return effectHolder.ReadView; } }

        public ApplyGradientEffect(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;

            constantBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<SharpDX.Vector2>();

            shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection(() => new Gradient1dShaders(graphicsDevice), SchaderCollectionStorage.Default);

            effectHolder = new SinglePassEffectHolder(this.graphicsDevice);

            // Shader resource slot 0 takes the input image and slot 1 the gradient. The constant
            // buffer pointer is fixed here, so later calls change only its contents.
            resourceTable = new ResourceBindingTableBuilder()
                .AddShaderResourcesEntry(0, 2, ResourceBindingStageFlags.Pixel)
                .AddSamplerEntry(0, 1, ResourceBindingStageFlags.Pixel)
                .AddStaticConstantBufferEntry(constantBuffer.NativePointer, 0, ResourceBindingStageFlags.Pixel)
                .Build();
        }

        public void Prepare(
            Texture2dReadView input,
            Texture1dReadView gradient,
            SharpDX.Direct3D11.SamplerState gradientSampler,
            float scale,
            float bias
            )
        {
            data.X = scale;
            data.Y = bias;

            this.inputGradient = gradient;
            this.samplerState = gradientSampler;
            resourceTable.SetShaderResource(0, 0, input.View.NativePointer);
            resourceTable.SetShaderResource(0, 1, gradient.View.NativePointer);

            // A null sampler falls back to the shared linear clamp preset, and the field keeps
            // whichever sampler ends up used.
            if (samplerState == null)
                samplerState = graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearClamp);

            resourceTable.SetSampler(0, 0, samplerState.NativePointer);

            // The pipeline depends on both formats, giving four cases: single-channel input with a
            // single-channel gradient, single-channel input with a colour gradient, multi-channel
            // input with a single-channel gradient, or both multi-channel. For example, an RGBA
            // input with an RGBA gradient takes the per-channel state.
            if (input.Format.IsSingleChannel())
            {
                if (gradient.Format.IsSingleChannel())
                    pipelineState = shaders.GetPipelineState_SingleChannel();
                else
                    pipelineState = shaders.GetPipelineState_SingleChannel_ToColor();
            }
            else
            {
                if (gradient.Format.IsSingleChannel())
                    pipelineState = shaders.GetPipelineState_Luminance();
                else
                    pipelineState = shaders.GetPipelineState_PerChannel();
            }


            // The output takes the input's size.
            effectHolder.SetProperties(input.Size, null);
        }

        /// <summary>
        /// The order matters: the pipeline, constants and table must all be in place before the
        /// pass draws, and detaching afterwards frees the slots for the next user of the context.
        /// </summary>
        public void Apply(Direct3D11GraphicsContext graphicsContext)
        {
            // state
            graphicsContext.SetPipelineState(pipelineState);

            // constant buffer
            graphicsContext.WriteConstantBuffer(constantBuffer, ref data);


            // srv
            graphicsContext.ResourceBindings.AttachTable(ref resourceTable);

            // apply
            effectHolder.Apply(graphicsContext);

            // detach
            graphicsContext.ResourceBindings.DetachTable(ref resourceTable);
        }

        public void Dispose()
        {
            constantBuffer.Dispose();
            effectHolder.Dispose();
            resourceTable.Dispose();

            // The shader collection came from the device's factory, so it is handed back with
            // Release instead of being disposed here.
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
        }
    }

}
