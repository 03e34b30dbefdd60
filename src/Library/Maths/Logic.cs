/*
 * Boolean operators as library functions: And, Nand, Or, Not and Xor. The binary ones use the
 * non-short-circuit & and | operators, which on bool give the same results as && and ||. Both
 * arguments are already evaluated values either way. Xor is written as inequality.
 */
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using System;

namespace SeldaVik.Library.Maths
{
    [FunctionLibrary("Logic")]
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class Logic
    {
        /// <summary>
        /// And, Nand and Or declare SelfDelegate, Reduce with Head order, and ClosedDelegate. Not
        /// and Xor carry none of these.
        /// </summary>
        [Metadata("flt.library.base.arithmetic.and", "And", "Boolean", Author = "Seldavik")]
        [SelfDelegate("flt.library.base.arithmetic.and.selfdelegate")]
        [Reduce("flt.library.base.arithmetic.and.reduce", MainParameterOrder.Head)]
        [ClosedDelegate("flt.library.base.arithmetic.and.closeddelegate")]
        public static bool And(bool input1, bool input2)
        { return input1 & input2; }
        /// <summary>
        /// Negates And, so the result is false only when both inputs are true.
        /// </summary>
        [Metadata("flt.library.base.arithmetic.nand", "Nand", "Boolean", Author = "Seldavik")]
        [Slicewise(false)]
        [Operator(false)]
        [SelfDelegate("flt.library.base.arithmetic.nand.selfdelegate")]
        [Reduce("flt.library.base.arithmetic.nand.reduce", MainParameterOrder.Head)]
        [ClosedDelegate("flt.library.base.arithmetic.nand.closeddelegate")]
        public static bool NAnd(bool input1, bool input2)
        { return !(input1 & input2); }

        /// <summary>
        /// True when at least one input is true; Or(false, false) is the only false case.
        /// </summary>
        [Metadata("flt.library.base.arithmetic.or", "Or", "Boolean", Author = "Seldavik")]
        [SelfDelegate("flt.library.base.arithmetic.or.selfdelegate")]
        [Reduce("flt.library.base.arithmetic.or.reduce", MainParameterOrder.Head)]
        [ClosedDelegate("flt.library.base.arithmetic.or.closeddelegate")]
        public static bool Or(bool input1, bool input2)
        { return input1 | input2; }

        [Metadata("flt.library.base.logic.not", "Not", "Boolean", Author = "Seldavik")]
        [Slicewise(false)]
        [Operator(false)]
        public static bool Not(bool input)
        { return !input; }

        /// <summary>
        /// True exactly when the inputs differ: Xor(true, false) is true, while Xor(true, true) and
        /// Xor(false, false) are false.
        /// </summary>
        [Metadata("flt.library.base.logic.xor", "Xor", "Boolean", Author = "Seldavik")]
        [Slicewise(false)]
        [Operator(false)]
        public static bool Xor(bool input1, bool input2)
        { return input1 != input2; }
    }
}
