/*
 * Fills every slot of a colour buffer with an opaque HSL colour of fixed saturation and lightness,
 * its hue a seeded random number in the unit range remapped by ValueMap.MapClamp onto huemin to
 * huemax.
 */
using System.Runtime.InteropServices;
using SharpDX;

namespace SeldaVik.Core.Maths.Generators
{
    [ComVisible(false)]
    public static class ColorSchemeGenerators
    {
        public static void RandomHue(Color4[] buffer, int seed, float huemin, float huemax, float sat, float light)
        {
            System.Random random = new System.Random(seed);
            for (int i = 0; i < buffer.Length; i++)
            {
                float hue = (float)random.NextDouble();
                hue = ValueMap.MapClamp(hue, 0, 1, huemin, huemax);
                buffer[i] = ColorSpaces.HSLToRGB(hue, sat, light, 1);
            }
        }
    }
}
