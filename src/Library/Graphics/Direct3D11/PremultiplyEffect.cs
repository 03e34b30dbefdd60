namespace SeldaVik.Library.Graphics.Direct3D11
{
    using System;
    using System.Runtime.InteropServices;
    using SeldaVik.Core.Graphics;
    using SeldaVik.Graphics.Direct3D11;
    using SeldaVik.Graphics.Direct3D11.Compositing;
    using SharpDX;

    /// <summary>
    /// Premultiply Effect.
    /// </summary>
    [ComVisible(false)]
    public class PremultiplyEffect : IDisposable
    {
        /// <summary>
        /// The graphics device.
        /// </summary>
        private Direct3D11GraphicsDevice graphicsDevice;

        /// <summary>
        /// Multipass shader collection.
        /// </summary>
        private PremultiplyShaders shaders;

        /// <summary>
        /// Fixed-pass Frame holder.
        /// </summary>
        private CompositingEffectHolder effectHolder;

        /// <summary>
        /// Initializes a new instance of the <see cref="PremultiplyEffect" /> class.
        /// </summary>
        /// <param name="graphicsDevice">Graphics Device.</param>
        /// <exception cref="ArgumentNullException">Argument <c>graphicsDevice</c> is null.</exception>
        public PremultiplyEffect(Direct3D11GraphicsDevice graphicsDevice)
        {
            // Fails early, since the shaders and holder are created through this device.
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException("graphicsDevice");
            }

            this.graphicsDevice = graphicsDevice;

            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<PremultiplyShaders>(() => new PremultiplyShaders(this.graphicsDevice), SchaderCollectionStorage.Default);

            ResourceBindingTableBuilder bindingTableBuilder = new ResourceBindingTableBuilder();
            // Premultiply has no parameters beyond dry/wet, so the default buffer size is zero.
            this.effectHolder = new CompositingEffectHolder(this.graphicsDevice, bindingTableBuilder, "Premultiply", 0);
        }

        /// <summary>
        /// Applies the Premultiply effect.
        /// </summary>
        /// <param name="input">Input.</param>
        /// <param name="maskProperties">The <see cref="EffectUnitMaskProperties" object.</param>
        /// <param name="dryWet">Dry/Wet ratio (0.0, 1.0)</param>
        /// <returns>Output</returns>
        public Texture2dReadView Apply(Texture2dReadView input, EffectUnitMaskProperties maskProperties, float dryWet)
        {
            // A null input gives a null output rather than an exception.
            if (input == null)
            {
                return null;
            }

            // False selects the unmasked state and true the masked one used by SetMaskProperties.
            var ps = this.shaders.GetPipelineState(false);
            this.effectHolder.SetPipelineState(ps);
            this.effectHolder.SetMaskProperties(maskProperties, this.shaders.GetPipelineState(true));
            this.effectHolder.SetDryWet(dryWet);

            // Drawing happens only after pipeline, mask and dry/wet are set.
            this.effectHolder.SetProperties(input, null);
            this.effectHolder.Apply(input);

            return this.effectHolder.ReadView;
        }

        /// <summary>
        /// Dispose.
        /// </summary>
        public void Dispose()
        {
            this.effectHolder.Dispose();
            this.graphicsDevice.ShaderCollectionFactory.Release(this.shaders);
        }
    }
}
