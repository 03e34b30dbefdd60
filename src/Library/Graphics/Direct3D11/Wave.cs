/*
 * Exposes a WaveGenerator as a texture-producing node. The constructor creates the generator for
 * the device, and Apply forwards the mode, color, frequency, offset, shape flags, gamma and alpha
 * flag to it and returns its view. Dispose frees the generator.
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
    public class Wave : IDisposable
    {
        private WaveGenerator effect;

        public Wave(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null) { throw new ArgumentNullException("graphicsDevice"); }
            effect = new WaveGenerator(graphicsDevice);
        }

        [Metadata("flt.library.graphics.direct3d11.compositing.generators.wave", "Wave", "Direct3D11", SubCategory = "Generators", Author = "jdoe", Help = "")]
        [Operator(false)]
        [Content("Output", ContentAttributeType.Texture)]
        public Texture2dReadView Apply(
            [Default(true)] bool enabled,
            [Default(512)] int outputWidth,
            [Default(512)] int outputHeight,
            WaveShaders.Mode mode,
            [Default(1f)] Color4 color,
            [Default(5f)] float frequency,
            float offset,
            bool soft,
            bool invert,
            bool flipY,
            [Default(1f)] float gamma,
            bool applyAlpha,
            bool generateMips)
        {
            // When disabled, no drawing happens and the generator's current ReadView is returned.
            if (!enabled) { return effect.ReadView; }
            // generateMips is the last parameter here but goes second in the call. soft, invert,
            // flipY and applyAlpha are all bool, so a misordering against WaveGenerator.Apply
            // would still compile.
            return effect.Apply(new Size2(outputWidth, outputHeight),
                generateMips, mode, color, frequency, offset, soft, invert, flipY, gamma, applyAlpha);
        }

        public void Dispose()
        {
            effect.Dispose();
        }
    }
}
