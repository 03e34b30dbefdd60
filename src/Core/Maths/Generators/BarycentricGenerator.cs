/*
 * Fills a Vector3 buffer with seeded random barycentric triples (u, v, w) that sum to one with no
 * negative part; the whole-array and allocating overloads delegate to the ranged method.
 */
using System;
using System.Runtime.InteropServices;
using SharpDX;

namespace SeldaVik.Core.Maths.Generators
{
    [ComVisible(false)]
    public static class BarycentricGenerator
    {  
        public static void Generate(Vector3[] data, int seed, int writeOffset, int elementCount)
        {
            Random generator = new Random(seed);
            for (int i = 0; i < elementCount; ++i)
            {
                float u = (float)generator.NextDouble();
                float v = (float)generator.NextDouble();
                float w;
                // Kept as the original sum because u is folded before v is tested; u 0.7 and v 0.6
                // sum to 1.3, so both fold to 0.3 and 0.4, giving w 0.3.
                var uv = u + v;

                // Inside the triangle?
                u = (u + v > 1.0f) ? (1.0f - u) : u;
                v = (uv    > 1.0f) ? (1.0f - v) : v;
                w = 1.0f - (u + v);
                data[i + writeOffset] = new Vector3(u, v, w);
            }
        }

        public static void Generate(Vector3[] data, int seed)
        {
            Generate(data, seed, 0, data.Length);
        }


        public static Vector3[] Generate(int seed, int count)
        {
            Vector3[] data = new Vector3[count];
            Generate(data, seed, 0, data.Length);
            return data;
        }
    }
}
