/*
 * Exposes a NoiseGenerator as a texture-producing node. The constructor builds the generator on
 * the given device, and Apply hands every noise setting to it in one call and returns the
 * resulting view. Dispose frees the generator.
 */
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Compositing;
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
    public class Noise : IDisposable
    {
        /// <summary>
        /// Created once per node and reused by every Apply call.
        /// </summary>
        private NoiseGenerator effect;

        public Noise(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null) { throw new ArgumentNullException("graphicsDevice"); }
            effect = new NoiseGenerator(graphicsDevice);
        }

        [Metadata("flt.library.graphics.direct3d11.compositing.generators.noises", "Noises", "Direct3D11", SubCategory = "Generators", Author = "jdoe", Help = "")]
        [Operator(false)]
        [Content("Output", ContentAttributeType.Texture)]
        public Texture2dReadView Apply([Default(true)] bool enabled,
            [Default(512)] int outputWidth,
            [Default(512)] int outputHeight,
            bool generateMips,
            NoiseGenerator.OutputType outputType,
            bool floatingPoint,
            NoisesShaders.Mode mode,
            [Default(1f)] Color4 color,
            Vector3 offset,
            [Default(4f)] Vector3 frequency,
            [Default(2f)] float lacunarity,
            [Default(0.5f)] float persistence,
            [Default(4)] int octaves,
            int initialSeed,
            NoiseGenerator.Interpolation interpolation,
            [Default(1f)] float gamma,
            bool ridge,
            float bias,
            [Default(1f)] float scale,
            [Default(0.001f)] float epsilon)
        {
            // When disabled, generation is skipped and the generator's current ReadView is
            // returned.
            if (!enabled) { return effect.ReadView; }
            // The arguments go positionally in declaration order, with only width and height
            // folded into a Size2. Neighbors share types (lacunarity and persistence are floats,
            // and so are bias, scale and epsilon), so a reordering here or in NoiseGenerator.Apply
            // would still compile but feed wrong values.
            return effect.Apply(
                new Size2(outputWidth, outputHeight),
                generateMips, outputType, floatingPoint, mode, color, offset,
                frequency, lacunarity, persistence, octaves, initialSeed, interpolation, gamma, ridge, bias, scale, epsilon);
        }

        public void Dispose()
        {
            effect.Dispose();
        }
    }
}
