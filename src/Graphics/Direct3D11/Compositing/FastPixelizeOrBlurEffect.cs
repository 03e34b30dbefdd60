/*
 * Pixelizes or blurs a texture by first copying it into a mip-mapped target and then running a
 * compositing effect that samples that target. Apply queues the mip generation as a graphics
 * command, picks a point or linear sampler from the blur flag, writes the single float amount into
 * the holder's constant data and applies the holder to the mip renderer's result. Dispose releases
 * the mip renderer, the holder and the borrowed shaders.
 */
namespace SeldaVik.Graphics.Direct3D11.Compositing
{
    using SeldaVik.Core.Graphics;
    using SharpDX;
    using System;
    using System.Drawing;
    using System.Runtime.InteropServices;

    [ComVisible(false)]
    public class FastPixelizeOrBlurEffect : IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private FastPixelizeOrBlurShaders shaders;
        private MipRenderer mipRenderer;
        private CompositingEffectHolder effectHolder;

        public FastPixelizeOrBlurEffect(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException("graphicsDevice");
            }

            this.graphicsDevice = graphicsDevice;
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection(
                () => new FastPixelizeOrBlurShaders(this.graphicsDevice),
                SchaderCollectionStorage.Default);

            this.mipRenderer = new MipRenderer(this.graphicsDevice);

            var bindingDescriptor = new ResourceBindingTableBuilder()
                .AddSamplerEntry(0, 1, ResourceBindingStageFlags.Pixel);

            // The constant data is one float, matching the amount written in Apply.
            this.effectHolder = new CompositingEffectHolder(
                this.graphicsDevice,
                bindingDescriptor,
                "PixelizeBlur",
                Utilities.SizeOf<float>());
        }

        public Texture2dReadView Apply(
            Texture2dReadView input,
            EffectUnitMaskProperties maskProperties,
            bool blur,
            float amount,
            float dryWet)
        {
            if (input == null)
            {
                return null;
            }

            // SetProperties must run before the command is pushed, because Process reads the input
            // and frame buffer it stores.
            this.mipRenderer.SetProperties(input);
            var task = new GraphicsCommand()
            {
                Id = Guid.Empty,
                Name = "Generate Mips",
                Task = this.mipRenderer.Process
            };

            // Mip generation is queued on the device's command encoder rather than run here, and
            // its result is what the holder samples below.
            this.graphicsDevice.CommandEncoder.PushCommand(ref task);

            this.effectHolder.SetPipelineState(this.shaders.GetPipelineState());
            this.effectHolder.SetMaskProperties(maskProperties, this.shaders.GetPipelineStateMask());

            // The same pixel shader serves both modes and only the sampler differs, linear clamp
            // for blur and point clamp for pixelize, so it is rebound on every call.
            if (blur)
            {
                this.effectHolder.BindingTable.SetSampler(
                    0, 0, graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearClamp).NativePointer);
            }
            else
            {
                this.effectHolder.BindingTable.SetSampler(
                    0, 0, graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.PointClamp).NativePointer);
            }

            this.effectHolder.WriteDefaultBufferData(ref amount);
            this.effectHolder.SetDryWet(dryWet);
            this.effectHolder.SetProperties(this.mipRenderer.Result, null);
            this.effectHolder.Apply(this.mipRenderer.Result);

            return this.effectHolder.ReadView;
        }

        public void Dispose()
        {
            this.mipRenderer.Dispose();
            this.effectHolder.Dispose();
            this.graphicsDevice.ShaderCollectionFactory.Release(this.shaders);
        }
    }

}
