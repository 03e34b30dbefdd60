using System;
using System.Linq.Expressions;
using System.Runtime.InteropServices;
using SeldaVik.Core;
using SeldaVik.Core.Reflection;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Generic
{
    /// <summary>
    /// Each instance compiles its divide delegate once at construction and reuses it on every
    /// evaluation.
    /// </summary>
    [Stateful]
    [ComVisible(false)]
    public class Divide<TItem>
    {
        Func<TItem, TItem, TItem> function;

        public Divide()
        {
            // Expression.Divide follows the operand type's rules: dividing integers truncates (7 /
            // 2 = 3) and throws on zero, while floats give Infinity or NaN.
            function = BinaryOperatorBuilder.BuildBinaryOperator<TItem>((p1, p2) => Expression.Divide(p1, p2));
        }

        /// <summary>
        /// Divides two items together
        /// </summary>
        /// <param name="item1">Input when pin is disconnected</param>
        /// <param name="item2">Input when pin is disconnected</param>
        /// <returns>The result</returns>
        [Operator]
        [Metadata("flt.library.base.generic.divide", "/", "Generic",
            Author = "Seldavik",
            Help = "Divides two items")]
        public TItem Add(TItem item1, TItem item2)
        {
            // The method is named Add, but it applies the delegate built from Expression.Divide.
            return function(item1, item2);
        }

        /// <summary>
        /// Divides two items together
        /// </summary>
        /// <returns>The closed function</returns>
        [Operator]
        [Metadata("flt.library.base.generic.divide.closed", "/", "Generic",
            SubCategory = "Closed",
            Author = "Seldavik",
            Help = "",
            HeaderKey = "LambdaFunction")]
        public Func<TItem, TItem, TItem> Closed()
        {
            // Returns the cached delegate itself, so no new expression is compiled per call.
            return function;
        }
    }
}
