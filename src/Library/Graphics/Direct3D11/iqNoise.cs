/*
 * Exposes an iqNoiseGenerator as a texture-producing node. The constructor creates it on the
 * device, and Apply forwards the frequency, offsets, strength, power, ridge, precision and mip
 * settings in one call and returns the resulting view. Dispose releases the generator.
 */
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using SharpDX.Direct3D11;
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    [ComVisible(false)]
    public class iqNoise : IDisposable
    {
        private iqNoiseGenerator effect;

        public iqNoise(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null) { throw new ArgumentNullException("graphicsDevice"); }
            effect = new iqNoiseGenerator(graphicsDevice);
        }

        [Metadata("flt.library.graphics.direct3d11.compositing.generators.iqnoise", "iqNoise", "Direct3D11", SubCategory = "Generators", Author = "jdoe", Help = "")]
        [Operator(false)]
        [Content("Output", ContentAttributeType.Texture)]
        public Texture2dReadView Apply([Default(true)] bool enabled,
            [Default(512)] int outputWidth,
            [Default(512)] int outputHeight,
            [Default(5f)] Vector2 frequency,
            Vector2 offset,
            [Default(1f)] float strength,
            [Default(1f)] float power,
            float valueOffset,
            bool ridge,
            bool floatingPoint = false, bool generateMips = false)
        {
            // When disabled, no new noise is generated and the generator's current ReadView is
            // returned.
            if (!enabled) { return effect.ReadView; }
            // frequency and offset are both Vector2, and strength, power and valueOffset are all
            // float, so the positional order must stay in step with iqNoiseGenerator.Apply.
            return effect.Apply(
                new Size2(outputWidth, outputHeight), frequency, offset, strength, power, valueOffset, ridge, floatingPoint, generateMips);
        }

        public void Dispose()
        {
            effect.Dispose();
        }
    }
}
