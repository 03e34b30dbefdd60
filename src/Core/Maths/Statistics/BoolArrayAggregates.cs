/*
 * Tests whether every element, or at least one element, of a bool array or of the count elements
 * from startIndex is true. Each whole-array overload passes 0 and array.Length to its slice
 * version.
 */
using System;


namespace SeldaVik.Core.Maths.Statistics
{
    [global::System.Runtime.InteropServices.ComVisible(false)]
    public static class BoolArrayAggregates
    {
        public static Boolean AllTrue(Boolean[] array, int startIndex, int count)
        {
            int end = startIndex + count;

            for (int i = startIndex; i < end; i++)
            {
                if (!array[i])
                {
                    return false;
                }
            }

            // An empty slice (count zero) never enters the loop, so it counts as all true, while
            // AnyTrue returns false in the same case. Scanning stops at the first false.
            return true;
        }

        public static Boolean AllTrue(Boolean[] array)
        {
            return AllTrue(array, 0, array.Length);
        }

        public static Boolean AnyTrue(Boolean[] array, int startIndex, int count)
        {
            int end = startIndex + count;

            for (int i = startIndex; i < end; i++)
            {
                if (array[i])
                {
                    return true;
                }
            }

            return false;
        }

        public static Boolean AnyTrue(Boolean[] array)
        {
            return AnyTrue(array, 0, array.Length);
        }
    }
}
