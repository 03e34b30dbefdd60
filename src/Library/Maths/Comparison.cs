/*
 * Wraps the four ordered float comparisons as boolean library functions, each a single relational
 * operator on its two inputs. Because these are the plain C# operators, any comparison involving
 * NaN returns false, including >= and <=.
 */
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Maths;
using SharpDX;
using System;

namespace SeldaVik.Library.Maths
{
    [FunctionLibrary("Comparison")]
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class Comparison
    {
        /// <summary>
        /// input1 is the left operand, so GreaterThan(3, 2) is true and GreaterThan(2, 2) is false.
        /// All four functions declare Reduce with Head order.
        /// </summary>
        [Metadata("flt.library.base.comparison.greaterthan", ">", "Value", Author = "Seldavik")]
        [Slicewise(false)]
        [Operator(false)]
        [Reduce("flt.library.base.comparison.greaterthan.reduce", MainParameterOrder.Head)]
        public static bool GreaterThan(float input1, float input2)
        { return input1 > input2; }

        [Metadata("flt.library.base.comparison.lowerthan", "<", "Value", Author = "Seldavik")]
        [Slicewise(false)]
        [Operator(false)]
        [Reduce("flt.library.base.comparison.lowerthan.reduce", MainParameterOrder.Head)]
        public static bool LowerThan(float input1, float input2)
        { return input1 < input2; }

        /// <summary>
        /// Differs from GreaterThan only on equal inputs: GreaterThanEqual(2, 2) is true.
        /// </summary>
        [Metadata("flt.library.base.comparison.greaterthaneq", ">=", "Value", Author = "Seldavik")]
        [Slicewise(false)]
        [Operator(false)]
        [Reduce("flt.library.base.comparison.greaterthaneq.reduce", MainParameterOrder.Head)]
        public static bool GreaterThanEqual(float input1, float input2)
        { return input1 >= input2; }

        /// <summary>
        /// LowerThanEqual(2, 2) is true where LowerThan(2, 2) is false.
        /// </summary>
        [Metadata("flt.library.base.comparison.lowerthaneq", "<=", "Value", Author = "Seldavik")]
        [Slicewise(false)]
        [Operator(false)]
        [Reduce("flt.library.base.comparison.lowerthaneq.reduce", MainParameterOrder.Head)]
        public static bool LowerThanEqual(float input1, float input2)
        { return input1 <= input2; }
    }
}
