/*
 * Wraps subtraction for any item type: the constructor builds a delegate once from
 * Expression.Subtract, the method named Add applies it, and Closed returns that same delegate for
 * use as a lambda.
 */
using System;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Reflection;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Generic
{
    [Stateful]
	[System.Runtime.InteropServices.ComVisible(false)]
    public class Subtraction<TItem>
    {
        private Func<TItem, TItem, TItem> function;

        public Subtraction()
        {
            function = BinaryOperatorBuilder.BuildBinaryOperator<TItem>(System.Linq.Expressions.Expression.Subtract);
        }

        [Metadata("flt.library.base.generic.subtract", "-", "Generic",
            Author = "Seldavik",
            Help = "Subtracts two items")]
        [Operator(false)]
        public TItem Add(TItem item1, TItem item2)
        {
            // Returns item1 minus item2 with the left operand first, so swapping the arguments
            // negates the result; for example, 5 and 3 give 2.
            return function(item1, item2);
        }

        [Metadata("flt.library.base.generic.subtract.closed", "-", "Generic",
            SubCategory = "Closed", Author = "Seldavik",
            Help = "",
            HeaderKey = "LambdaFunction")]
        [Operator(false)]
        public Func<TItem, TItem, TItem> Closed()
        {
            return function;
        }
    }
}
