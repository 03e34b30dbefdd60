/*
 * Writes normally distributed floats, scaled by standardDeviation and shifted by offset, by the
 * polar method: each accepted point gives two values, the second held in secondGaussValue and
 * written at the next index.
 */
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Core.Maths.Generators
{
    [ComVisible(false)]
    public static class GaussianNormalGenerator
    {
        public static void GenerateFloat(float offset, float standardDeviation, int seed, float[] data, int writeOffset,
                                         int elementCount)
        {
            Random generator = new Random(seed);
            bool fetched = false;
            float secondGaussValue = 0f;

            for (int i = 0; i < elementCount; ++i)
            {
                if (fetched)
                {
                    fetched = false;
                    data[i + writeOffset] = secondGaussValue * standardDeviation + offset;
                    continue;
                }

                float v1, v2, s;
                // Redraws until the point is strictly inside the unit circle, as about 79 percent
                // of tries are.
                do
                {
                    v1 = (float)generator.NextDouble() * 2 - 1;
                    v2 = (float)generator.NextDouble() * 2 - 1;
                    s = v1 * v1 + v2 * v2;
                } while (s >= 1);

                // With v1 0.3 and v2 0.4, s is 0.25 and this factor about 3.33, giving values near
                // 1.0 and 1.33.
                s = (float)Math.Sqrt(-2.0 * Math.Log(s) / s);
                float firstGaussValue = v1 * s;
                secondGaussValue = v2 * s;
                fetched = true;

                data[i + writeOffset] = firstGaussValue * standardDeviation + offset;
            }
        }
    }
}
