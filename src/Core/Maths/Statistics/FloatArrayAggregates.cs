/*
 * Computes bounds, maximum, minimum, mean, sum, product and mean of squares over a float array or
 * over the count elements from startIndex. Each method has a whole-array overload that passes 0
 * and array.Length. Every slice method walks indices startIndex to startIndex + count − 1 in one
 * pass and returns its running value, so an empty slice yields the loop's starting value.
 */
using System;


namespace SeldaVik.Core.Maths.Statistics
{
    [global::System.Runtime.InteropServices.ComVisible(false)]
    public static class FloatArrayAggregates
    {
        public static Range<float> Bounds(float[] array, int startIndex, int count)
        {
            // Starting the maximum at float.MinValue and the minimum at float.MaxValue lets the
            // first element replace both. An empty slice returns this inverted range, with
            // MinimumValue above MaximumValue.
            var range = new Range<float>();
            range.MaximumValue = float.MinValue;
            range.MinimumValue = float.MaxValue;

            int end = startIndex + count;

            for (int i = startIndex; i < end; i++)
            {
                // For {3, -1, 2} the maximum goes 3, 3, 3 and the minimum 3, -1, -1, giving
                // minimum −1 and maximum 3.
                range.MaximumValue = (range.MaximumValue > array[i]) ? range.MaximumValue : array[i];
                range.MinimumValue = (range.MinimumValue < array[i]) ? range.MinimumValue : array[i];
            }

            return range;
        }

        public static Range<float> Bounds(float[] array)
        {
            return Bounds(array, 0, array.Length);
        }

        public static float Max(float[] array, int startIndex, int count)
        {
            float max = float.MinValue;
            int end = startIndex + count;

            for (int i = startIndex; i < end; i++)
            {
                max = (max > array[i]) ? max : array[i];
            }

            return max;
        }

        public static float Max(float[] array)
        {
            return Max(array, 0, array.Length);
        }

        public static float Min(float[] array, int startIndex, int count)
        {
            float min = float.MaxValue;
            int end = startIndex + count;

            for (int i = startIndex; i < end; i++)
            {
                min = (min < array[i]) ? min : array[i];
            }

            return min;
        }

        public static float Min(float[] array)
        {
            return Min(array, 0, array.Length);
        }

        public static float Mean(float[] array, int startIndex, int count)
        {
            float sum = 0;
            int end = startIndex + count;

            for (int i = startIndex; i < end; i++)
            {
                sum += array[i];
            }

            // Divides by count, not by the number of elements visited, so count zero gives 0f / 0,
            // which is NaN. For {2, 4, 9}: 15 / 3 = 5.
            return (sum / count);
        }

        public static float Mean(float[] array)
        {
            return Mean(array, 0, array.Length);
        }
                
        public static float Sum(float[] array, int startIndex, int count)
        {
            float sum = 0;
            int end = startIndex + count;

            for (int i = startIndex; i < end; i++)
            {
                sum += array[i];
            }

            return sum;
        }

        public static float Sum(float[] array)
        {
            return Sum(array, 0, array.Length);
        }

        public static float Product(float[] array, int startIndex, int count)
        {
            // Starts at 1 so an empty slice yields the multiplicative identity; any zero element
            // makes the result zero.
            float product = 1.0f;
            int end = startIndex + count;

            for (int i = startIndex; i < end; i++)
            {
                product *= array[i];
            }

            return product;
        }

        public static float Product(float[] array)
        {
            return Product(array, 0, array.Length);
        }

        public static float MeanSquare(float[] array, int startIndex, int count)
        {
            float sum = 0;
            int end = startIndex + count;

            for (int i = startIndex; i < end; i++)
            {
                sum += (array[i] * array[i]);
            }

            // Mean of the squares, with no square root taken: {3, -4} gives (9 + 16) / 2 = 12.5.
            return (sum / count);
        }

        public static float MeanSquare(float[] array)
        {
            return MeanSquare(array, 0, array.Length);
        }
    }
}
