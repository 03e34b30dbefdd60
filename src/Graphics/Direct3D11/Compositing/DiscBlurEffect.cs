/*
 * Applies a disc blur to a texture through a compositing effect holder, using the disc blur pixel
 * shaders and a linear-clamp sampler. The constructor borrows the shaders from the device's
 * factory, sizes the holder's constant data to one Vector4 and binds the sampler once. Apply then
 * fills that data, sets mask and dry/wet, runs the holder on the input and returns the holder's
 * read view.
 */
namespace SeldaVik.Graphics.Direct3D11.Compositing
{
    using SeldaVik.Core.Graphics;
    using SharpDX;
    using System;
    using System.Drawing;
    using System.Runtime.InteropServices;

    [ComVisible(false)]
    public class DiscBlurEffect : IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private DiscBlurShaders shaders;
        private CompositingEffectHolder effectHolder;

        public DiscBlurEffect(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException("graphicsDevice");
            }

            this.graphicsDevice = graphicsDevice;
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection(
                () => new DiscBlurShaders(this.graphicsDevice),
                SchaderCollectionStorage.Default);

            var bindingDescriptor = new ResourceBindingTableBuilder()
                .AddSamplerEntry(0, 1, ResourceBindingStageFlags.Pixel);

            this.effectHolder = new CompositingEffectHolder(
                this.graphicsDevice,
                bindingDescriptor,
                "Disc Blur",
                Utilities.SizeOf<Vector4>());

            // The sampler never changes, so it is bound once here instead of in every Apply.
            this.effectHolder.BindingTable.SetSampler(
                0, 0, graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearClamp).NativePointer);
        }

        public Texture2dReadView Apply(
            Texture2dReadView input,
            EffectUnitMaskProperties maskProperties,
            float width,
            float dryWet)
        {
            // A null input returns null without touching the holder.
            if (input == null)
            {
                return null;
            }

            this.effectHolder.SetPipelineState(this.shaders.GetPipelineState());
            this.effectHolder.SetMaskProperties(maskProperties, this.shaders.GetPipelineStateMask());

            // Packs input width and height, the blur width and a constant 1 into the Vector4 the
            // holder was sized for; a 1920 by 1080 input with width 4 writes (1920, 1080, 4, 1).
            var effectData = new Vector4(input.Size.Width, input.Size.Height, width, 1.0f);
            this.effectHolder.WriteDefaultBufferData(ref effectData);

            this.effectHolder.SetDryWet(dryWet);
            this.effectHolder.SetProperties(input, null);
            this.effectHolder.Apply(input);

            return this.effectHolder.ReadView;
        }

        public void Dispose()
        {
            this.effectHolder.Dispose();
            this.graphicsDevice.ShaderCollectionFactory.Release(this.shaders);
        }
    }
}
