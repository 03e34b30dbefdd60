namespace SeldaVik.Library.Graphics.Direct3D11
{
    using System;
    using System.Runtime.InteropServices;
    using SeldaVik.Core.Graphics;
    using SeldaVik.Graphics.Direct3D11;
    using SeldaVik.Graphics.Direct3D11.Compositing;
    using SharpDX;

    /// <summary>
    /// Normalize effect.
    /// </summary>
    [ComVisible(false)]
    public class NormalizeEffect : IDisposable
    {
        /// <summary>
        /// The graphics device.
        /// </summary>
        private Direct3D11GraphicsDevice graphicsDevice;

        /// <summary>
        /// Multipass shader collection.
        /// </summary>
        private NormalizeShaders shaders;

        /// <summary>
        /// Fixed-pass Frame holder.
        /// </summary>
        private CompositingEffectHolder effectHolder;

        /// <summary>
        /// Initializes a new instance of the <see cref="NormalizeEffect" /> class.
        /// </summary>
        /// <param name="graphicsDevice">Graphics Device.</param>
        /// <exception cref="ArgumentNullException">Argument <c>graphicsDevice</c> is null.</exception>
        public NormalizeEffect(Direct3D11GraphicsDevice graphicsDevice)
        {
            // Fails early, since the shaders and holder are created through this device.
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException("graphicsDevice");
            }

            this.graphicsDevice = graphicsDevice;

            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<NormalizeShaders>(() => new NormalizeShaders(this.graphicsDevice), SchaderCollectionStorage.Default);

            ResourceBindingTableBuilder bindingTableBuilder = new ResourceBindingTableBuilder();
            // The mode selects the shader, so no constant buffer is needed and its size is zero.
            this.effectHolder = new CompositingEffectHolder(this.graphicsDevice, bindingTableBuilder, "Normalize", 0);
        }

        /// <summary>
        /// Applies the normalization effect.
        /// </summary>
        /// <param name="input">Input.</param>
        /// <param name="maskProperties">The <see cref="EffectUnitMaskProperties" object.</param>
        /// <param name="mode">Normalize mode.</param>
        /// <param name="dryWet">Dry/Wet ratio (0.0, 1.0)</param>
        /// <returns>Output</returns>
        public Texture2dReadView Apply(Texture2dReadView input, EffectUnitMaskProperties maskProperties, NormalizeShaders.Mode mode, float dryWet)
        {
            // A null input gives a null output rather than an exception.
            if (input == null)
            {
                return null;
            }

            // Fetches the unmasked state for the main pass; the masked variant for the same mode
            // goes to SetMaskProperties.
            var ps = this.shaders.GetPipelineState(mode, false);
            this.effectHolder.SetPipelineState(ps);
            this.effectHolder.SetMaskProperties(maskProperties, this.shaders.GetPipelineState(mode, true));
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
