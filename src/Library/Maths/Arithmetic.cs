/*
 * Provides the arithmetic functions of a library registered under the name "Arithmetic", as static
 * methods that work on single float, int or bool values. None of them keeps state, so each result
 * depends only on its arguments and the calls can happen in any order. The attributes on each
 * method supply an identifier, a display name, a category and, for some methods, further
 * identifiers with MainParameterOrder.Head. Float results follow IEEE rules, giving Infinity or
 * NaN instead of throwing. The exceptions are Sign on NaN, Round with out-of-range decimals, and
 * Mod with a zero or overflowing divisor.
 */
using System;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Maths;
#pragma warning disable 1591
#pragma warning disable 1573

namespace SeldaVik.Library.Maths
{
    /// <summary>
    /// The class has no fields, so no method can affect another through shared values.
    /// </summary>
    [FunctionLibrary("Arithmetic")]
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class Arithmetic
    {
        [Metadata("flt.library.base.arithmetic.addfloat", "+", "Value", Author = "Seldavik", Help = "Adds two numbers")]
        [Operator(false), Slicewise(false)]
        [Reduce("flt.library.base.arithmetic.reduce.addfloat", MainParameterOrder.Head)]
        public static float Add([Name("Input 1")] float input1, [Name("Input 2")] float input2)
        {
            // Float overflow gives Infinity instead of throwing, for example 3e38f + 3e38f gives
            // positive infinity.
            return input1 + input2;
        }

        [Metadata("flt.library.base.arithmetic.mulfloat", "*", "Value", Author = "Seldavik", Help = "Multiplies two numbers")]
        [Operator(false), Slicewise(false)]
        [Reduce("flt.library.base.arithmetic.reduce.mulfloat", MainParameterOrder.Head)]
        public static float Multiply([Name("Input 1")] float input1, [Name("Input 2")] float input2)
        {
            // Overflow gives Infinity here as well, and 0 times Infinity gives NaN.
            return input1 * input2;
        }

        [Metadata("flt.library.base.arithmetic.subfloat", "-", "Value", Author = "Seldavik", Help = "Subtracts two numbers")]
        [Operator(false), Slicewise(false)]
        [Reduce("flt.library.base.arithmetic.reduce.subfloat", MainParameterOrder.Head)]
        public static float Subtract([Name("Input 1")] float input1, [Name("Input 2")] float input2)
        {
            // The order of operands matters: Subtract(2, 5) is -3. Infinity minus Infinity is NaN.
            return input1 - input2;
        }

        [Metadata("flt.library.base.arithmetic.divfloat", "/", "Value", Author = "Seldavik", Help = "Divides two numbers")]
        [Slicewise(false), Operator(false), Reduce("flt.library.base.arithmetic.reduce.divfloat", MainParameterOrder.Head)]
        public static float Divide([Name("Input 1")] float input1, [Name("Input 2")] float input2 = 1)
        {
            // The default of 1 passes input1 through unchanged. Float division by zero gives
            // Infinity or NaN rather than throwing.
            return input1 / input2;
        }

        /// <summary>
        /// Epsilon is an absolute tolerance, not a relative one. Near 1e7 neighbouring float values
        /// are 1 apart, so at that size only identical values count as equal.
        /// </summary>
        [Metadata("flt.library.base.arithmetic.nearequal", "=", "Value", Author = "Seldavik")]
        [Slicewise(false), Operator(false)]
        public static bool NearEqual(float input1, float input2, float epsilon = 0.000001f)
        {
            // The comparison is strict, so a difference exactly equal to epsilon is not equal. NaN
            // inputs and an epsilon of 0 always give false.
            return Math.Abs(input1 - input2) < epsilon;
        }

        /// <summary>
        /// On a tie the second argument is returned, which shows with signed zeros: Min(-0f, 0f)
        /// gives +0 because -0 &lt; 0 is false.
        /// </summary>
        [Metadata("flt.library.base.arithmetic.min", "Min", "Value", Author = "Seldavik", Help = "Gets the minimum between two values")]
        [Slicewise(false), Operator(false)]
        [Reduce("flt.library.base.arithmetic.min.reduce", MainParameterOrder.Head)]
        [ClosedDelegate("flt.library.base.arithmetic.min.closeddelegate")]
        [SelfDelegate("flt.library.base.arithmetic.min.selfdelegate")]
        public static float Min(float input1, float input2)
        {
            // Any comparison with NaN is false, so the result depends on argument order. Min(NaN,
            // 1) gives 1, while Min(1, NaN) gives NaN.
            return input1 < input2 ? input1 : input2;
        }

        /// <summary>
        /// On a tie the second argument is returned, so Max(0f, -0f) gives -0.
        /// </summary>
        [Metadata("flt.library.base.arithmetic.max", "Max", "Value", Author = "Seldavik", Help = "Gets the maxmimum between two values")]
        [Slicewise(false), Operator(false)]
        [Reduce("flt.library.base.arithmetic.max.reduce", MainParameterOrder.Head)]
        [ClosedDelegate("flt.library.base.arithmetic.max.closeddelegate")]
        [SelfDelegate("flt.library.base.arithmetic.max.selfdelegate")]
        public static float Max(float input1, float input2)
        {
            // The same NaN rule as Min applies. Max(NaN, 1) gives 1, while Max(1, NaN) gives NaN.
            return input1 > input2 ? input1 : input2;
        }

        [Metadata("flt.library.base.arithmetic.power", "Power", "Value", Author = "Seldavik", Help = "Raises a number to an exponent")]
        [Slicewise(false), Operator(false)]
        [Reduce("flt.library.base.arithmetic.reduce.power", MainParameterOrder.Head)]
        [SelfDelegate("flt.library.base.arithmetic.self.power")]
        public static float Pow(float input, float power)
        {
            // The power is computed in double and narrowed to float, so results beyond float range
            // become Infinity. A negative base with a non-integer exponent gives NaN, for example
            // Pow(-8, 0.5f).
            return (float)Math.Pow(input, power);
        }

        /// <summary>
        /// Rounding works on the float's exact binary value after widening to double. A number that
        /// prints as a decimal midpoint may therefore lie slightly off it. The rounded double is
        /// then narrowed to the nearest float, so 0.12 is stored only approximately.
        /// </summary>
        [Metadata("flt.library.base.arithmetic.round", "Round", "Value", Author = "Seldavik")]
        [Slicewise(false), Operator(false)]
        [SelfDelegate("flt.library.base.arithmetic.round.self")]
        [Reduce("flt.library.base.arithmetic.round.reduce", MainParameterOrder.Head)]
        public static float Round(float input, int decimals = 2)
        {
            // Math.Round rounds midpoints to even, so 0.125 with 2 decimals gives 0.12. Decimals
            // outside 0..15 throw ArgumentOutOfRangeException.
            return (float)Math.Round(input, decimals);
        }

        [Metadata("flt.library.base.arithmetic.sqrt", "Sqrt", "Value", Author = "Seldavik")]
        [Slicewise(false), Operator(false)]
        public static float Sqrt(float input)
        {
            // A negative input gives NaN.
            return (float)Math.Sqrt(input);
        }

        /// <summary>
        /// Math.Sign returns the int -1, 0 or 1, which becomes a float on return. Both +0 and -0
        /// give 0.
        /// </summary>
        [Metadata("flt.library.base.arithmetic.sign", "Sign", "Value", Author = "Seldavik", Help = "Gets sign of the current value")]
        [Slicewise(false), Operator(false)]
        public static float Sign(float input)
        {
            // Math.Sign throws ArithmeticException for NaN input.
            return Math.Sign(input);
        }

        [Metadata("flt.library.base.arithmetic.exp", "Exp", "Value", Author = "Seldavik", Help = "Gets exp of the current value")]
        [Slicewise(false), Operator(false)]
        public static float Exp(float input)
        {
            // The exponential is computed in double and then cast. Inputs above about 88.7 still
            // fit in a double but overflow to float Infinity, and very negative inputs give 0.
            return (float)Math.Exp(input);
        }

        [Metadata("flt.library.base.arithmetic.log", "Log", "Value", Author = "Seldavik", Help = "Gets Log of the current value")]
        [Slicewise(false), Operator(false)]
        public static float Log(float input)
        {
            // A negative input gives NaN and zero gives negative infinity.
            return (float)Math.Log(input);
        }


        [Metadata("flt.library.base.arithmetic.log10", "Log10", "Value", Author = "Seldavik", Help = "Gets Log of the current value")]
        [Slicewise(false), Operator(false)]
        public static float Log10(float input)
        {
            // The same rules as Log apply: a negative input gives NaN and zero gives negative
            // infinity.
            return (float)Math.Log10(input);
        }

        /// <summary>
        /// The int remainder becomes a float on return. In C#, int.MinValue % -1 throws
        /// OverflowException.
        /// </summary>
        [Metadata("flt.library.base.arithmetic.mod", "Mod", "Value", Author = "Seldavik", Keywords = new[] { "" })]
        [Slicewise(false), Operator(false)]
        public static float Mod(int input, int elementCount)
        {
            // The C# remainder takes the sign of the dividend, so Mod(-1, 4) is -1. An
            // elementCount of zero throws DivideByZeroException.
            return input % elementCount;
        }


        [Metadata("flt.library.base.arithmetic.sliceindex", "SliceIndex", "Value", Author = "Seldavik", Keywords = new[] { "ZMod" })]
        [Slicewise(false), Operator(false)]
        public static float SliceIndex(int input, int elementCount)
        {
            // The result of Core.Utilities.InfiniteModIndexer is an int and becomes a float on
            // return.
            return Core.Utilities.InfiniteModIndexer(input, elementCount);
        }

        [Metadata("flt.library.base.arithmetic.frac", "Frac", "Value", Author = "Seldavik")]
        [Slicewise(false), Operator(false)]
        public static float Frac(float input)
        {
            // The cast truncates toward zero, so the result keeps the input's sign. Frac(-1.25) is
            // -0.25, not 0.75.
            return input - (int)input;
        }

        [Metadata("flt.library.base.arithmetic.abs", "Abs", "Value", Author = "Seldavik")]
        [Slicewise(false), Operator(false)]
        public static float Abs(float input)
        {
            // The test is false for -0 and NaN, so both take the negated branch. -(-0) gives +0,
            // and NaN stays NaN.
            return input > 0 ? input : -input;
        }


        [Metadata("flt.library.base.arithmetic.floor", "Floor", "Value", Author = "Seldavik")]
        [Slicewise(false), Operator(false)]
        public static float Floor(float input)
        {
            // The result rounds toward negative infinity, so Floor(-1.5) is -2, unlike the
            // truncation in Frac. Floats of magnitude 2^23 or more are already whole numbers and
            // come back unchanged.
            return (float)Math.Floor(input);
        }

        [Metadata("flt.library.base.arithmetic.ceil", "Ceil", "Value", Author = "Seldavik")]
        [Slicewise(false), Operator(false)]
        public static float Ceil(float input)
        {
            // The result rounds toward positive infinity, so Ceil(-1.5) is -1 and Ceil(1.2) is 2.
            return (float)Math.Ceiling(input);
        }


        [Metadata("flt.library.base.arithmetic.boolAsvalue", "AsValue", "Bool", Author = "Seldavik")]
        [Slicewise(false), Operator(false)]
        public static float AsValue([Name("Input")] bool input)
        {
            // True maps to 1f and false maps to 0f.
            return input ? 1 : 0;
        }

        /// <summary>
        /// An even input is at most int.MaxValue - 1, so adding 1 cannot overflow. Odd inputs,
        /// including int.MaxValue, come back unchanged. For example, NextOdd(4) is 5 and NextOdd(5)
        /// is 5.
        /// </summary>
        [Metadata("flt.library.base.arithmetic.nextodd", "NextOdd", "Int", Author = "Seldavik")]
        [Slicewise(false), Operator(false)]
        public static int NextOdd(int input)
        {
            // A negative odd number has remainder -1, which is not 0, so it is returned unchanged.
            // NextOdd(-3) is -3 and NextOdd(-4) is -3.
            return input % 2 == 0 ? input + 1 : input;
        }

        /// <summary>
        /// Positive odd inputs step up by one and even inputs come back unchanged. For example,
        /// NextEven(5) is 6 and NextEven(4) is 4.
        /// </summary>
        [Metadata("flt.library.base.arithmetic.nexteven", "NextEven", "Int", Author = "Seldavik")]
        [Slicewise(false), Operator(false)]
        public static int NextEven(int input)
        {
            // NextEven(-3) gives -2. At int.MaxValue, unchecked addition wraps to int.MinValue.
            return input % 2 != 0 ? input + 1 : input;
        }
    }
}
