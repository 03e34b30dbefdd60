/*
 * Builds a one-dimensional lookup texture whose red channel holds a Fresnel reflectance curve and
 * whose green channel holds a falloff curve raised to a caller-chosen power. Each texel is
 * computed in double precision, quantised to a byte per channel, packed into one 32-bit word and
 * uploaded once as an immutable texture.
 */
using System;
using System.Runtime.InteropServices;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Graphics.Direct3D11.Algorithms
{
	[ComVisible(false)]
	public static class FresnelMap1d
	{
		public static Texture1dReadView CreateFresnelMap ( Direct3D11GraphicsDevice graphicsDevice, int width, float blendingTerm = 16f)
        {
            Vector2[] vec = new Vector2[width];
            int i = 0;
            while (i < width)
            {
                double x = (double)i / width;
                double n = 1.33;
                double v = Math.Sqrt(x * x + n * n - 1.0);
                // Fresnel reflectance with x as the cosine term and relative index n, using v =
                // sqrt(x² + n² - 1): at x = 0 it is exactly 1, and as x nears 1 it falls to about
                // 0.02.
                float f = (float)(0.5 * Math.Pow(v - x, 2.0) / Math.Pow(v + x, 2.0) * (Math.Pow(x * (v + x) - 1.0, 2.0) / Math.Pow(x * (v - x) + 1.0, 2.0) + 1.0));
                double f2 = 1.0 / (1.0 + x);
                // The green term is 1 at x = 0 and about 0.5^16 near x = 1 with the default power,
                // which rounds to byte 0.
                vec[i] = new Vector2(f, (float)Math.Pow(f2, blendingTerm));
                i++;
            }
            int[] pixels = new int[width];
            int j = 0;
            while (j < vec.Length)
            {
                int fresnel = Convert.ToInt32(vec[j].X * 255f);
                int blend = Convert.ToInt32(vec[j].Y * 255f);
                // Fresnel goes in the low byte and blend in the next byte, so in R8G8B8A8 memory
                // order they land in red and green, and blue and alpha stay 0.
                pixels[j] = (blend << 8 | fresnel);
                j++;
            }
            Texture1dReadView result;
            using (DataStream ds = DataStream.Create<int>(pixels, true, true, 0, true))
            {
                result = graphicsDevice.ResourceFactory.CreateImmutableTexture1d(width, Format.R8G8B8A8_UNorm, ds);
            }
            return result;
        }
	}
}
