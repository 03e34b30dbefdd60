/*
 * Builds blue-noise point sets in the unit square or cube by best-candidate sampling: each new
 * point is the one, among several random candidates, whose nearest already placed point is
 * farthest away, measured with MathUtils.ToroidalDistanceSquared. Each overload draws from its own
 * seeded System.Random, so a seed fixes the whole set. The work grows roughly with
 * sampleMultiplier times the cube of elementCount, because every candidate is compared with all
 * earlier points.
 */
using System.Runtime.InteropServices;
using SharpDX;

namespace SeldaVik.Core.Maths.Generators
{
    [ComVisible(false)]
    public static class BlueNoiseGenerator
    {
        public static void Generate(Vector2[] data, int elementCount, int sampleMultiplier, int seed)
        {
            System.Random random = new System.Random(seed);
            // The first point is a plain random draw and is written even when elementCount is 0,
            // so data needs at least one slot.
            data[0] = RandomUtil.NextVector2(random, Vector2.Zero, Vector2.One);

            for (int i = 1; i < elementCount; i++)
            {
                // The candidate count grows with the points already placed; with sampleMultiplier
                // 2, point 3 is chosen from 7 candidates.
                var NumSamples = i * sampleMultiplier + 1;

                Vector2 bestVec = Vector2.Zero;
                float bestDistance = float.MaxValue;
                // Starts at zero so the first candidate with any positive nearest distance is
                // taken; later candidates replace it only when strictly farther from their nearest
                // placed point.
                float mostDistant = 0.0f;

                for (int sample = 0; sample < NumSamples; ++sample)
                {
                    Vector2 v = RandomUtil.NextVector2(random, Vector2.Zero, Vector2.One);

                    // find minimum squared distance to prior points
                    bestDistance = float.MaxValue;
                    for (int j = 0; j < i; ++j)
                    {
                        float d2 = MathUtils.ToroidalDistanceSquared(data[j], v);
                        if (d2 < bestDistance)
                            bestDistance = d2;
                    }

                    // is this point more distant than current best?
                    if (bestDistance > mostDistant)
                    {
                        bestVec = v;
                        mostDistant = bestDistance;
                    }
                }

                data[i] = bestVec;
            }
        }

        /// <summary>
        /// Same algorithm as the Vector2 overload, with candidates drawn in the unit cube.
        /// </summary>
        public static void Generate (Vector3[] data, int elementCount, int sampleMultiplier, int seed)
        {
            System.Random random = new System.Random(seed);
            data[0] = RandomUtil.NextVector3(random, Vector3.Zero, Vector3.One);

            for (int i = 1; i < elementCount; i++)
            {
                var NumSamples = i * sampleMultiplier + 1;

                Vector3 bestVec = Vector3.Zero;
                float bestDistance = float.MaxValue;
                float mostDistant = 0.0f;

                for (int sample = 0; sample < NumSamples; ++sample)
                {
                    Vector3 v = RandomUtil.NextVector3(random, Vector3.Zero, Vector3.One);

                    // find minimum squared distance to prior points
                    bestDistance = float.MaxValue;
                    for (int j = 0; j < i; ++j)
                    {
                        float d2 = MathUtils.ToroidalDistanceSquared(data[j], v);
                        if (d2 < bestDistance)
                            bestDistance = d2;
                    }

                    // is this point more distant than current best?
                    if (bestDistance > mostDistant)
                    {
                        bestVec = v;
                        mostDistant = bestDistance;
                    }
                }

                data[i] = bestVec;
            }
        }
    }
}
