/*
 * Turns a CheckerboardGenerator into a texture-producing graph node. The constructor creates one
 * generator for the device, and Apply forwards the size, the two colors, x, y and the mip flag to
 * it and returns the generator's view. Dispose releases the generator.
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
    public class Checkerboard : IDisposable
    {
        /// <summary>
        /// Owned by this node, created once and reused by every Apply call.
        /// </summary>
        private CheckerboardGenerator effect;

        public Checkerboard(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null) { throw new ArgumentNullException("graphicsDevice"); }
            effect = new CheckerboardGenerator(graphicsDevice);
        }

        [Metadata("flt.library.graphics.direct3d11.compositing.generators.checkerboard", "Checkerboard", "Direct3D11", SubCategory = "Generators", Author = "jdoe", Help = "")]
        [Operator(false)]
        [Content("Output", ContentAttributeType.Texture)]
        public Texture2dReadView Apply([Default(true)] bool enabled,
            [Default(512)] int outputWidth,
            [Default(512)] int outputHeight,
            [Default(new float[] { 0f, 0f, 0f, 1f })] Color4 color1,
            [Default(1f)] Color4 color2,
            int x = 16, int y = 16, bool generateMips = false)
        {
            // When disabled, generation is skipped and the generator's current ReadView is
            // returned, so downstream nodes keep whatever it last held.
            if (!enabled) { return effect.ReadView; }
            // Width and height are packed into one Size2, and x and y (both 16 by default) are
            // passed through unchanged.
            return effect.Apply(new Size2(outputWidth, outputHeight), generateMips, color1, color2, x, y);
        }

        public void Dispose()
        {
            effect.Dispose();
        }
    }
}
