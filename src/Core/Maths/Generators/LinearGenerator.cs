using System.Runtime.InteropServices;

namespace SeldaVik.Core.Maths.Generators
{
    [ComVisible(false)]
    public static class LinearGenerator
    {
        /// <summary>
        ///     Generates linear sample positions with a given center position and width.
        ///     All generated positions will be in between the range of: 
        ///     <c>input - width * 0.5f, input + width * 0.5f</c>.
        /// </summary>
        /// <param name="data">The array in which to store the results for. 
        ///     This array is assumed to be pre-allocated.</param>
        /// <param name="input">The input offset at which the line will be centered.</param>
        /// <param name="width">The framing width of the line.</param>
        public static void Generate(float[] data, float input, float width)
        {
            // Empty arrays return early; a single element still divides by zero below.
            if (data.Length == 0)
                return;

            // Kept as float so the division below is not integer division.
            float elementCount  = data.Length;
            float start         = -(width * 0.5f);
            // Both ends are included: width 2 over 5 elements gives -1, -0.5, 0, 0.5, 1, offset by
            // input.
            float increment     = width / (elementCount - 1);

            for (var i = 0; i < elementCount; i++)
            {
                data[i] = start + input;
                start   = start + increment;
            }
        }

        /// <summary>
        ///     Generates linear sample positions with a given center position and width.
        ///     Every generated value will be in between the range of 
        ///     <c>-width * 0.5f, width * 0.5f</c>.
        /// </summary>
        /// <param name="data">The array in which to store the results for. 
        ///     This array is assumed to be pre-allocated.</param>
        /// <param name="width">The range of values that the array will be filled with.</param>
        public static void Generate(float[] data, float width)
        {
            if (data.Length == 0)
                return;

            float elementCount = data.Length;
            float start = -(width * 0.5f);
            float increment = width / (elementCount - 1);

            for (var i = 0; i < elementCount; i++)
            {
                data[i] = start;
                start = start + increment;
            }
        }

        /// <summary>
        /// A count of 1 gives a division by zero in the width step.
        /// </summary>
        public static float[] Generate(float width, int count)
        {
            float[] data = new float[count];
            Generate(data, width);
            return data;
        }

        public static float[] Generate(float input, float width, int count)
        {
            float[] data = new float[count];
            Generate(data, input, width);
            return data;
        }
    }
}
