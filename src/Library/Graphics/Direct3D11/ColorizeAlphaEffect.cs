/*
 * Tints an image with a colour through a compositing effect holder, with masking and a dry/wet
 * blend. The two flags select among shader variants. The same flags also pick the matching mask
 * pipeline, so the masked and unmasked paths use the same variant. Apply returns the holder's read
 * view, or null for a null input.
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
    public class ColorizeAlphaEffect : IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private ColorizeAlphaShaders shaders;
        private CompositingEffectHolder effectHolder;
        public ColorizeAlphaEffect(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;

            shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<ColorizeAlphaShaders>(() => new ColorizeAlphaShaders(graphicsDevice), SchaderCollectionStorage.Default);

            // The point clamp sampler is bound statically at pixel slot 0 and never changes.
            var rtb = new ResourceBindingTableBuilder()
                .AddStaticSamplerPreset(this.graphicsDevice, SamplerStatePreset.PointClamp, 0, ResourceBindingStageFlags.Pixel);

            // The constant buffer is sized for one Color4 (four floats), which is what Apply
            // writes.
            effectHolder = new CompositingEffectHolder(this.graphicsDevice, rtb, "Colorize Alpha", SharpDX.Utilities.SizeOf<Color4>());
        }

        public Texture2dReadView Apply(Texture2dReadView input,
            EffectUnitMaskProperties maskProperties,
            Color4 color,
            bool presetToGray,
            bool setLuminanceAsAlpha,
            float dryWet)
        {
            if (input == null)
                return null;

            var pipelineState = shaders.GetPipelineState(presetToGray, setLuminanceAsAlpha);
            effectHolder.SetPipelineState(pipelineState);

            effectHolder.SetMaskProperties(maskProperties, shaders.GetPipelineStateMask(presetToGray, setLuminanceAsAlpha));
            effectHolder.WriteDefaultBufferData<Color4>(ref color);
            effectHolder.SetDryWet(dryWet);

            effectHolder.SetProperties(input, null, null);

            effectHolder.Apply(input);

            return effectHolder.ReadView;
        }

        public void Dispose()
        {
            effectHolder.Dispose();

            graphicsDevice.ShaderCollectionFactory.Release(shaders);
        }
    }

}
