/*
 * Builds a normal map from an image in one pixel-shader pass. Prepare binds the input, picks a
 * pipeline by the input's channel count, and fills a Vector3 with inverse width, inverse height
 * and scale. Apply uploads that vector, binds the table with its fixed linear clamp sampler, runs
 * the pass and unbinds. Prepare must run before Apply, and the output, sized like the input, is
 * read through ReadView.
 */
using System;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Compositing;
using SharpDX.Direct3D;
using SeldaVik.Core.Graphics;
using SharpDX;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class GenerateNormalMapEffect : IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private GenerateNormalMapShaders shaders;
        private DynamicConstantBuffer constantBuffer;
        private SinglePassEffectHolder effectHolder;

        private ResourceBindingTable resourceTable;

        
        private PipelineState pipelineState;
        /// <summary>
        /// X and Y hold the texel step and Z the scale passed to Prepare.
        /// </summary>
        private Vector3 cbufferData;
        public Texture2dReadView ReadView { get { return effectHolder.ReadView; } }

        public GenerateNormalMapEffect(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;

            constantBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Vector3>();

            shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection(() => new GenerateNormalMapShaders(graphicsDevice), SchaderCollectionStorage.Default);

            effectHolder = new SinglePassEffectHolder(this.graphicsDevice);

            resourceTable = new ResourceBindingTableBuilder()
                .AddShaderResourcesEntry(0, 1, ResourceBindingStageFlags.Pixel)
                .AddStaticSamplerEntry(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearClamp).NativePointer, 0, ResourceBindingStageFlags.Pixel)
                .AddStaticConstantBufferEntry(constantBuffer.NativePointer, 0, ResourceBindingStageFlags.Pixel)
                .Build();
        }

        public void Prepare(Texture2dReadView input, ColorChannel colorChannel, float scale)
        {
            effectHolder.SetProperties(input.Size, null);
            resourceTable.SetShaderResource(0, 0, input.View.NativePointer);

            // A single-channel input has only one source channel, so colorChannel is ignored.
            // Otherwise colorChannel selects the multi-channel pipeline variant.
            if (input.Format.IsSingleChannel())
            {
                pipelineState = shaders.GetPipelineStateSingleChannel();
            }
            else
            {
                pipelineState = shaders.GetPipelineStateMultiChannel(colorChannel);
            }

            // A 512x256 input with scale 2 gives (0.001953, 0.003906, 2); a zero width or height
            // gives infinity.
            cbufferData.X = 1.0f / input.Size.Width;
            cbufferData.Y = 1.0f / input.Size.Height;
            cbufferData.Z = scale;
        }

        /// <summary>
        /// Uses only state stored by Prepare. The vector is uploaded on each call, so a new Prepare
        /// takes effect on the next Apply.
        /// </summary>
        public void Apply(Direct3D11GraphicsContext graphicsContext)
        {
            // state
            graphicsContext.SetPipelineState(pipelineState);

            // constant buffer
            graphicsContext.WriteConstantBuffer(constantBuffer, ref cbufferData);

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

            graphicsDevice.ShaderCollectionFactory.Release(shaders);
        }
    }

}
