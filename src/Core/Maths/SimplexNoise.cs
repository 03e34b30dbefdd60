/*
 * Noise2D and Noise3D sum octaves of the single-octave Noise functions. Each Noise call skews the
 * input onto a simplex grid, finds the three (2d) or four (3d) corners of the simplex that holds
 * the point, and adds a falloff-weighted gradient dot product from each. Corner gradients come
 * from grad3, picked by hashing the corner's lattice coordinates through perm, a shuffled table
 * built once when the class is initialized and only read afterwards.
 */
using System;

namespace SeldaVik.Core.Maths
{
    /// <summary>
    /// Simplex noise summed over octaves: each octave doubles the frequency and scales the weight
    /// by persist. The sum is divided by the total weight, so it stays within -1 to 1.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class SimplexNoise
    {
        /// <summary>
        /// perm is 512 long, holding the 256-entry shuffle twice, so nested lookups such as ii + 1
        /// + perm[jj + 1], at most 256 + 255 = 511, index it without wrapping.
        /// </summary>
        private static readonly int[] perm = BuildPermutation();

        /// <summary>
        /// Twelve gradients pointing at the midpoints of a cube's edges; the 2d code reads only
        /// their first two components.
        /// </summary>
        private static readonly int[][] grad3 =
        {
            new[] { 1, 1, 0 }, new[] { -1, 1, 0 }, new[] { 1, -1, 0 }, new[] { -1, -1, 0 },
            new[] { 1, 0, 1 }, new[] { -1, 0, 1 }, new[] { 1, 0, -1 }, new[] { -1, 0, -1 },
            new[] { 0, 1, 1 }, new[] { 0, -1, 1 }, new[] { 0, 1, -1 }, new[] { 0, -1, -1 }
        };

        private static int[] BuildPermutation()
        {
            var p = new int[256];
            for (int i = 0; i < 256; i++)
            {
                p[i] = i;
            }
            // A fixed seed makes the shuffle repeatable, so the same inputs give the same noise on
            // each call.
            var random = new Random(0);
            // Swaps each slot i, from the top down, with a random slot from 0 to i, giving a
            // permutation of 0 to 255.
            for (int i = 255; i > 0; i--)
            {
                int j = random.Next(i + 1);
                int t = p[i];
                p[i] = p[j];
                p[j] = t;
            }
            var result = new int[512];
            for (int i = 0; i < 512; i++)
            {
                result[i] = p[i & 255];
            }
            return result;
        }

        private static int FastFloor(double x)
        {
            // The cast truncates toward zero, so negatives are stepped down: -1.5 casts to -1 and
            // returns -2, while 2.5 returns 2.
            int xi = (int)x;
            return x < xi ? xi - 1 : xi;
        }

        private static double Dot(int[] g, double x, double y)
        {
            return g[0] * x + g[1] * y;
        }

        private static double Dot(int[] g, double x, double y, double z)
        {
            return g[0] * x + g[1] * y + g[2] * z;
        }

        public static double Noise2D(double x, double y, int octaves, double frequency, double persist)
        {
            double total = 0.0, amplitude = 1.0, weight = 0.0;
            for (int i = 0; i < octaves; i++)
            {
                total += Noise(x * frequency, y * frequency) * amplitude;
                weight += amplitude;
                amplitude *= persist;
                frequency *= 2.0;
            }
            // With 0 or fewer octaves the loop never runs and 0 is returned; with 2 octaves and
            // persist 0.5 the result is (n1 + 0.5 * n2) / 1.5.
            return weight == 0.0 ? 0.0 : total / weight;
        }

        public static double Noise3D(double x, double y, double z, int octaves, double frequency, double persist)
        {
            double total = 0.0, amplitude = 1.0, weight = 0.0;
            for (int i = 0; i < octaves; i++)
            {
                total += Noise(x * frequency, y * frequency, z * frequency) * amplitude;
                weight += amplitude;
                amplitude *= persist;
                frequency *= 2.0;
            }
            return weight == 0.0 ? 0.0 : total / weight;
        }

        public static double Noise(double xin, double yin)
        {
            const double F2 = 0.36602540378443865;
            const double G2 = 0.21132486540518713;
            double s = (xin + yin) * F2;
            // i and j are the skewed lattice cell; x0 and y0 are the point's offset from that
            // cell's first corner after unskewing with G2.
            int i = FastFloor(xin + s);
            int j = FastFloor(yin + s);
            double t = (i + j) * G2;
            double x0 = xin - (i - t);
            double y0 = yin - (j - t);
            // The larger offset picks the middle corner: x0 0.3 and y0 0.1 step along x first,
            // giving (1, 0); equal offsets step along y.
            int i1 = x0 > y0 ? 1 : 0;
            int j1 = x0 > y0 ? 0 : 1;
            double x1 = x0 - i1 + G2, y1 = y0 - j1 + G2;
            double x2 = x0 - 1.0 + 2.0 * G2, y2 = y0 - 1.0 + 2.0 * G2;
            // Masking to 0..255 keeps the lattice hash periodic and within perm, and % 12 folds
            // the hash onto the twelve gradients.
            int ii = i & 255, jj = j & 255;
            double n = Corner(0.5 - x0 * x0 - y0 * y0, grad3[perm[ii + perm[jj]] % 12], x0, y0)
                + Corner(0.5 - x1 * x1 - y1 * y1, grad3[perm[ii + i1 + perm[jj + j1]] % 12], x1, y1)
                + Corner(0.5 - x2 * x2 - y2 * y2, grad3[perm[ii + 1 + perm[jj + 1]] % 12], x2, y2);
            return 70.0 * n;
        }

        private static double Corner(double t, int[] g, double x, double y)
        {
            // A corner whose value of 0.5 (2d) or 0.6 (3d) minus its squared distance is negative
            // is out of reach and adds nothing; otherwise its weight is that value to the fourth
            // power.
            if (t < 0.0)
            {
                return 0.0;
            }
            t *= t;
            return t * t * Dot(g, x, y);
        }

        private static double Corner(double t, int[] g, double x, double y, double z)
        {
            if (t < 0.0)
            {
                return 0.0;
            }
            t *= t;
            return t * t * Dot(g, x, y, z);
        }

        public static double Noise(double xin, double yin, double zin)
        {
            const double F3 = 1.0 / 3.0;
            const double G3 = 1.0 / 6.0;
            double s = (xin + yin + zin) * F3;
            int i = FastFloor(xin + s), j = FastFloor(yin + s), k = FastFloor(zin + s);
            double t = (i + j + k) * G3;
            double x0 = xin - (i - t), y0 = yin - (j - t), z0 = zin - (k - t);
            int i1, j1, k1, i2, j2, k2;
            // Sorting the three offsets picks the path through the cube: x0 0.5, y0 0.3 and z0 0.1
            // fall in the first branch, giving the second corner (1, 0, 0) and the third (1, 1,
            // 0).
            if (x0 >= y0)
            {
                if (y0 >= z0) { i1 = 1; j1 = 0; k1 = 0; i2 = 1; j2 = 1; k2 = 0; }
                else if (x0 >= z0) { i1 = 1; j1 = 0; k1 = 0; i2 = 1; j2 = 0; k2 = 1; }
                else { i1 = 0; j1 = 0; k1 = 1; i2 = 1; j2 = 0; k2 = 1; }
            }
            else
            {
                if (y0 < z0) { i1 = 0; j1 = 0; k1 = 1; i2 = 0; j2 = 1; k2 = 1; }
                else if (x0 < z0) { i1 = 0; j1 = 1; k1 = 0; i2 = 0; j2 = 1; k2 = 1; }
                else { i1 = 0; j1 = 1; k1 = 0; i2 = 1; j2 = 1; k2 = 0; }
            }
            double x1 = x0 - i1 + G3, y1 = y0 - j1 + G3, z1 = z0 - k1 + G3;
            double x2 = x0 - i2 + 2.0 * G3, y2 = y0 - j2 + 2.0 * G3, z2 = z0 - k2 + 2.0 * G3;
            double x3 = x0 - 1.0 + 3.0 * G3, y3 = y0 - 1.0 + 3.0 * G3, z3 = z0 - 1.0 + 3.0 * G3;
            int ii = i & 255, jj = j & 255, kk = k & 255;
            double n = Corner(0.6 - x0 * x0 - y0 * y0 - z0 * z0, grad3[perm[ii + perm[jj + perm[kk]]] % 12], x0, y0, z0)
                + Corner(0.6 - x1 * x1 - y1 * y1 - z1 * z1, grad3[perm[ii + i1 + perm[jj + j1 + perm[kk + k1]]] % 12], x1, y1, z1)
                + Corner(0.6 - x2 * x2 - y2 * y2 - z2 * z2, grad3[perm[ii + i2 + perm[jj + j2 + perm[kk + k2]]] % 12], x2, y2, z2)
                + Corner(0.6 - x3 * x3 - y3 * y3 - z3 * z3, grad3[perm[ii + 1 + perm[jj + 1 + perm[kk + 1]]] % 12], x3, y3, z3);
            return 32.0 * n;
        }
    }
}
