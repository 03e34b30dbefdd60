/*
 * Exposes a premultiply pass as a texture operator. One PremultiplyEffect is built for the device
 * at construction. Apply returns null for a null input and the input itself when disabled.
 * Otherwise it returns what the effect produces from the input, the mask and the dry/wet amount.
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
    public class PremultiplyTFX : IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private PremultiplyEffect effect;

        public PremultiplyTFX(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;
            effect = new PremultiplyEffect(this.graphicsDevice);
        }

        [Metadata("flt.library.graphics.direct3d11.compositing.premultiply", "Premultiply", "Direct3D11", SubCategory = "Compositing",
          Author = "daldetro", Help = "")]
        [Operator(false)]
        [Content("Output", ContentAttributeType.Texture)]
        public SeldaVik.Graphics.Direct3D11.Texture2dReadView Apply(
            [Default(true)] bool enabled,
            SeldaVik.Graphics.Direct3D11.Texture2dReadView input,
            EffectUnitMaskProperties maskProperties,
            float dryWet = 1.0f
            )
        {
            // The null check comes first, so a null input returns null even when disabled.
            if (input == null)
                return null;

            if (!enabled)
                return input;

            // maskProperties is forwarded as given, null included. dryWet defaults to 1.
            return effect.Apply(
                input, maskProperties,
                dryWet);
        }

        public void Dispose()
        {
            effect.Dispose();
        }
    }
}
