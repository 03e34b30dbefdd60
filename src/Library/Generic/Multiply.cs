using System;
using System.Linq.Expressions;
using System.Runtime.InteropServices;
using SeldaVik.Core;
using SeldaVik.Core.Reflection;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Generic
{
    /// <summary>
    /// Each instance holds its own compiled delegate, so the expression tree is built once per node
    /// rather than on every evaluation.
    /// </summary>
    [Stateful]
    [ComVisible(false)]
    public class Multiply<TItem>
    {
        Func<TItem, TItem, TItem> function;

        public Multiply()
        {
            // The delegate is built in the constructor, so a type without a usable multiply
            // operator fails when the node is created, not when it is evaluated.
            function = BinaryOperatorBuilder.BuildBinaryOperator<TItem>((p1, p2) => Expression.Multiply(p1, p2));
        }

        /// <summary>
        /// Multiples two items together
        /// </summary>
        /// <param name="item1">Input when pin is disconnected</param>
        /// <param name="item2">Input when pin is disconnected</param>
        /// <returns>The result</returns>
        [Operator]
        [Metadata("flt.library.base.generic.multiply", "*", "Generic",
            Author = "Seldavik",
            Help = "Multiplies two items")]
        public TItem Add(TItem item1, TItem item2)
        {
            // The method is named Add, but it applies the delegate built from Expression.Multiply.
            return function(item1, item2);
        }

        /// <summary>
        /// Multiples two items together
        /// </summary>
        /// <returns>The closed function</returns>
        [Operator]
        [Metadata("flt.library.base.generic.multiply.closed", "*", "Generic",
            SubCategory = "Closed",
            Author = "Seldavik",
            Help = "",
            HeaderKey = "LambdaFunction")]
        public Func<TItem, TItem, TItem> Closed()
        {
            // Returns the same cached delegate every time, so callers can reuse it without
            // rebuilding an expression.
            return function;
        }
    }
}
