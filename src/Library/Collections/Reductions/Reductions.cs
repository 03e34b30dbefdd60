/*
 * Reduces spreads to single values: equality of two spreads, boolean all and any, a bit-packed
 * integer, and the sum, product, min, max, mean and mean square of numbers. Each method is static
 * and independent, and empty input returns a fixed value before any work is done. The float
 * reductions pass the spread's backing Buffer to FloatArrayAggregates with offset 0 and
 * SliceCount, so only the first SliceCount entries count. The hand-written loops are bounded by
 * SliceCount in the same way.
 */
#region usings

using System;

using SeldaVik.Core.Collections;
using SeldaVik.Core.Maths.Statistics;
using SeldaVik.Runtime.Attributes;


#endregion Usings


#pragma warning disable 1591

namespace SeldaVik.Library.Collections.Reductions
{
    [FunctionLibrary("Reductions")]
    public static class Reductions
    {

        [Metadata("flt.library.collections.reduction.allequal", "AllEqual", "Aggregate", SubCategory = "", Author = "daldetro", HeaderKey = "LambdaProcessor")]
        [Operator(false)]
        public static bool AllEqualReductionNode<T>(Spread<T> input1, Spread<T> input2)
        {
            // Spreads of different length are never equal. Two empty spreads pass this test, skip
            // the loop and return true.
            if (input1.SliceCount != input2.SliceCount)
            {
                return false;
            }

            for (int i = 0; i < input1.SliceCount; i++)
            {
                // Elements are compared pairwise by index with their own Equals, and the first
                // mismatch ends the scan.
                if (!input1[i].Equals(input2[i]))
                {
                    return false;
                }
            }
            return true;
        }

        [Metadata("flt.library.collections.reduction.alltrue", "AllTrue", "Aggregate", SubCategory = "Boolean", Author = "daldetro", HeaderKey = "LambdaProcessor")]
        [Operator(false)]
        public static bool AndReductionNode(Spread<bool> input)
        {
            // Empty input returns true, the neutral value for a logical AND. Otherwise the scan
            // stops at the first false slice.
            if (input.SliceCount == 0)
            {
                return true;
            }
            bool[] inputData = input.Buffer;
            for (int i = 0; i < input.SliceCount; i++)
            {
                if (!inputData[i])
                {
                    return false;
                }
            }
            return true;
        }

        [Metadata("flt.library.collections.reduction.anytrue", "AnyTrue", "Aggregate", SubCategory = "Boolean", Author = "daldetro", HeaderKey = "LambdaProcessor")]
        [Operator(false)]
        public static bool OrReductionNode(Spread<bool> input)
        {
            // Empty input returns false, the neutral value for a logical OR. Otherwise the scan
            // stops at the first true slice.
            if (input.SliceCount == 0)
            {
                return false;
            }
            bool[] inputData = input.Buffer;
            for (int i = 0; i < input.SliceCount; i++)
            {
                if (inputData[i])
                {
                    return true;
                }
            }
            return false;
        }

        [Metadata("flt.library.collections.reduction.bitfield", "BitFieldToInt", "Aggregate", SubCategory = "", Author = "daldetro", HeaderKey = "LambdaProcessor")]
        [Operator(false)]
        public static int BitFieldNode(Spread<bool> input)
        {
            // A null spread yields 0, the value of a bit field with no bits set.
            if (input == null)
            {
                return 0;
            }
            int retValue = 0;
            // Only the first eight slices are read, and slice i adds 2 to the power i, so the
            // result lies from 0 to 255. For example, true, false, true gives 1 + 4 = 5, and a
            // ninth slice is ignored.
            int numbitstoncheck = Math.Min(input.Count, 8);
            int bitvalue = 1;
            for (int i = 0; i < numbitstoncheck; i++)
            {
                if (input[i])
                {
                    retValue += bitvalue;
                }
                bitvalue *= 2;
            }
            return retValue;
        }


        [Metadata("flt.library.collections.reduction.addfloat", "Sum", "Aggregate", SubCategory = "Value", Author = "daldetro", HeaderKey = "LambdaProcessor")]
        [Operator(false)]
        public static float AddReductionNodeFloat(Spread<float> input)
        {
            // An empty spread sums to 0.
            if (input.SliceCount == 0)
            {
                return 0;
            }
            return FloatArrayAggregates.Sum(input.Buffer, 0, input.SliceCount);
        }

        [Metadata("flt.library.collections.reduction.addint", "Sum", "Aggregate", SubCategory = "Int", Author = "daldetro", HeaderKey = "LambdaProcessor")]
        [Operator(false)]
        public static int AddReductionNodeInt(Spread<int> input)
        {
            if (input.SliceCount == 0)
            {
                return 0;
            }
            // The total uses plain int addition, so under C#'s default unchecked arithmetic a sum
            // beyond the int range wraps instead of throwing.
            int retValue = 0;
            int[] inputData = input.Buffer;

            for (int i = 0; i < input.SliceCount; i++)
            {
                retValue += inputData[i];
            }
            return retValue;
        }

        [Metadata("flt.library.collections.reduction.mulfloat", "Product", "Aggregate", SubCategory = "Value", Author = "daldetro", HeaderKey = "LambdaProcessor")]
        [Operator(false)]
        public static float MultiplyReductionNode(Spread<float> input)
        {
            // An empty product returns 1, the multiplicative identity, while the other numeric
            // reductions here return 0.
            if (input.SliceCount == 0)
            {
                return 1f;
            }
            return FloatArrayAggregates.Product(input.Buffer, 0, input.SliceCount);
        }

        [Metadata("flt.library.collections.reduction.minfloat", "Min", "Aggregate", SubCategory = "Value", Author = "daldetro", HeaderKey = "LambdaProcessor")]
        [Operator(false)]
        public static float MinReductionNode(Spread<float> input)
        {
            // Empty input has no minimum, so 0 is returned, and a caller cannot tell this apart
            // from a real minimum of 0.
            if (input.SliceCount == 0)
            {
                return 0;
            }
            return FloatArrayAggregates.Min(input.Buffer, 0, input.SliceCount);
        }

        [Metadata("flt.library.collections.reduction.maxfloat", "Max", "Aggregate", SubCategory = "Value", Author = "daldetro", HeaderKey = "LambdaProcessor")]
        [Operator(false)]
        public static float MaxReductionNode(Spread<float> input)
        {
            // Empty input returns 0 in the same way as Min.
            if (input.SliceCount == 0)
            {
                return 0;
            }
            return FloatArrayAggregates.Max(input.Buffer, 0, input.SliceCount);
        }

        [Metadata("flt.library.collections.reduction.meanfloat", "Mean", "Aggregate", SubCategory = "Value", Author = "daldetro", HeaderKey = "LambdaProcessor")]
        [Operator(false)]
        public static float MeanReductionNode(Spread<float> input)
        {
            // Empty input returns 0 rather than calling Mean with a count of zero.
            if (input.SliceCount == 0)
            {
                return 0;
            }
            return FloatArrayAggregates.Mean(input.Buffer, 0, input.SliceCount);
        }

        [Metadata("flt.library.collections.reduction.meansquarefloat", "Mean", "Aggregate", SubCategory = "Value", Author = "daldetro", HeaderKey = "LambdaProcessor")]
        [Operator(false)]
        public static float MeanSquareReductionNode(Spread<float> input)
        {
            // Uses the same empty rule as Mean, and the averaging of squared values is left to
            // FloatArrayAggregates.MeanSquare.
            if (input.SliceCount == 0)
            {
                return 0;
            }
            return FloatArrayAggregates.MeanSquare(input.Buffer, 0, input.SliceCount);
        }
    }
}
