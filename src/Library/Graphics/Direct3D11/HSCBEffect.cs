namespace SeldaVik.Library.Graphics.Direct3D11
{
    using System;
    using System.Runtime.InteropServices;
    using SeldaVik.Core.Graphics;
    using SeldaVik.Graphics.Direct3D11;
    using SeldaVik.Graphics.Direct3D11.Compositing;
    using SharpDX;

    /// <summary>
    /// HSCB Effect.
    /// </summary>
    [ComVisible(false)]
    public class HSCBEffect : IDisposable
    {
        /// <summary>
        /// The graphics device.
        /// </summary>
        private Direct3D11GraphicsDevice graphicsDevice;

        /// <summary>
        /// Multipass shader collection.
        /// </summary>
        private HSCBShader shaders;

        /// <summary>
        /// Fixed-pass Frame holder.
        /// </summary>
        private CompositingEffectHolder effectHolder;

        /// <summary>
        /// Default constant buffer.
        /// </summary>
        private HSCBShader.cbuffer cbuffer;

        /// <summary>
        /// Initializes a new instance of the <see cref="HSCBEffect" /> class.
        /// </summary>
        /// <param name="graphicsDevice">Graphics Device.</param>
        /// <exception cref="ArgumentNullException">Argument <c>graphicsDevice</c> is null.</exception>
        public HSCBEffect(Direct3D11GraphicsDevice graphicsDevice)
        {
            // Fails early, since the shaders and holder are created through this device.
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException("graphicsDevice");
            }

            this.graphicsDevice = graphicsDevice;

            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<HSCBShader>(() => new HSCBShader(this.graphicsDevice), SchaderCollectionStorage.Default);

            ResourceBindingTableBuilder bindingTableBuilder = new ResourceBindingTableBuilder();
            // The holder is given the byte size of HSCBShader.cbuffer so its default buffer
            // matches the struct written in Apply.
            this.effectHolder = new CompositingEffectHolder(this.graphicsDevice, bindingTableBuilder, "Hscb", Utilities.SizeOf<HSCBShader.cbuffer>());
        }

        /// <summary>
        /// Applies the HSCB effect.
        /// </summary>
        /// <param name="input">Input.</param>
        /// <param name="maskProperties">The <see cref="EffectUnitMaskProperties" object.</param>
        /// <param name="hue">Hue value.</param>
        /// <param name="saturation">Saturation value.</param>
        /// <param name="contrast">Contrast value.</param>
        /// <param name="brightness">Brightness value.</param>
        /// <param name="drywet">Dry/Wet ratio (0.0 , 1.0)</param>
        /// <returns>Output</returns>
        public Texture2dReadView Apply(Texture2dReadView input, EffectUnitMaskProperties maskProperties, float hue, float saturation, float contrast, float brightness, float drywet)
        {
            // A null input gives a null output rather than an exception, so callers can chain
            // effects without checks.
            if (input == null)
            {
                return null;
            }

            // Values are written into the cached struct and uploaded by WriteDefaultBufferData
            // below.
            this.cbuffer.brightness = brightness;
            this.cbuffer.contrast = contrast;
            this.cbuffer.hueShift = hue;
            this.cbuffer.saturation = saturation;

            var ps = this.shaders.GetPipelineState();
            this.effectHolder.SetPipelineState(ps);
            // The mask pipeline state is passed alongside the mask properties, so masked and
            // unmasked drawing both use this shader set.
            this.effectHolder.SetMaskProperties(maskProperties, this.shaders.GetPipelineStateMask());
            this.effectHolder.WriteDefaultBufferData<HSCBShader.cbuffer>(ref this.cbuffer);
            this.effectHolder.SetDryWet(drywet);

            // Properties and the draw come last, after pipeline state, mask, constants and dry/wet
            // have been set for this call.
            this.effectHolder.SetProperties(input, null);
            this.effectHolder.Apply(input);

            return this.effectHolder.ReadView;
        }

        /// <summary>
        /// Dispose.
        /// </summary>
        public void Dispose()
        {
            // Releases the shared shader collection through the factory before disposing the owned
            // holder.
            this.graphicsDevice.ShaderCollectionFactory.Release(this.shaders);
            this.effectHolder.Dispose();
        }
    }
}
