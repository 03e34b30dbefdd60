/*
 * Exposes a normalization pass as a texture operator. The constructor builds one NormalizeEffect
 * for the device. Each Apply call either passes the input through or hands it, with the mask, mode
 * and dry/wet amount, to that effect and returns the effect's result. Dispose releases the effect.
 */
using System;
using System.Runtime.InteropServices;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using SeldaVik.Core.Attributes;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Compositing;


namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    [ComVisible(false)]
    public class NormalizeTFX : IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private NormalizeEffect effect;

        public NormalizeTFX(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;
            effect = new NormalizeEffect(this.graphicsDevice);
        }

        [Metadata("flt.library.graphics.direct3d11.compositing.normalize", "Normalize", "Direct3D11", SubCategory = "Compositing",
          Author = "daldetro", Help = "")]
        [Operator(false)]
        [Content("Output", ContentAttributeType.Texture)]
        public SeldaVik.Graphics.Direct3D11.Texture2dReadView Apply(
            [Default(true)] bool enabled,
            SeldaVik.Graphics.Direct3D11.Texture2dReadView input,
            EffectUnitMaskProperties maskProperties,
            SeldaVik.Graphics.Direct3D11.Compositing.NormalizeShaders.Mode mode,
            float dryWet = 1.0f
            )
        {
            // A null input yields null before the enabled check, so the output is null whatever
            // the switch says.
            if (input == null)
                return null;

            // When disabled, the input reference itself is returned, so the output is the upstream
            // texture.
            if (!enabled)
                return input;

            // The mask is passed on even when null, with no Default substitution as in the effect
            // units.
            return effect.Apply(
                input, maskProperties,
                mode, dryWet);
        }

        public void Dispose()
        {
            effect.Dispose();
        }
    }
}
