using System;
using System.Runtime.InteropServices;
using SharpDX;

namespace SeldaVik.Core.Maths.Generators
{
    [ComVisible(false)]
    public static class LerpGenerator
    {
        /// <summary>
        ///     Generates a random number that lies somewhere between two vectors and writes it to a given buffer array.
        /// </summary>
        /// <param name="inputArray">The buffer to output the random data into</param>
        /// <param name="from">The starting value in between which the random number lies</param>
        /// <param name="to">The ending value in between which the random number lies</param>
        /// <param name="seed">The seed for the random number generator.</param>
        public static void GenerateRandonInBetween(Vector3[] inputArray, Vector3 from, Vector3 to, int seed)
        {
            Random random = new Random(seed);
            // Each element lies on the segment between from and to, not anywhere in the box they
            // span.
            for (int i = 0; i < inputArray.Length; i++)
            {
                float lrp = (float) random.NextDouble();
                inputArray[i] = Vector3.Lerp(@from, to, lrp);
            }
        }

        public static void GenerateRandonInBetween(Vector2[] inputArray, Vector2 from, Vector2 to, int seed)
        {
            Random random = new Random(seed);
            for (int i = 0; i < inputArray.Length; i++)
            {
                float lrp = (float)random.NextDouble();
                inputArray[i] = Vector2.Lerp(@from, to, lrp);
            }
        }
    }
}
