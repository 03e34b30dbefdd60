using System;
using System.Linq.Expressions;
using System.Runtime.InteropServices;
using SeldaVik.Core;
using SeldaVik.Core.Reflection;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Generic
{
    /// <summary>
    /// The comparison is compiled once in the constructor and reused on every evaluation of this
    /// node.
    /// </summary>
    [Stateful]
    [ComVisible(false)]
    public class GreaterThanEqual<TItem>
    {
        Func<TItem, TItem, bool> function;

        public GreaterThanEqual()
        {
            // The delegate is built up front, so a type without a greater-than-or-equal operator
            // fails when the node is created, not on first use.
            function = BinaryOperatorBuilder.BuildPredicateOperator<TItem>((p1, p2) =>
                                                                           Expression.GreaterThanOrEqual(p1, p2));
        }

        /// <summary>
        /// Checks if item 1 is greater than or equals item 2
        /// </summary>
        /// <param name="item1">First item to compare, connections only</param>
        /// <param name="item2">Second item to compare, connections only</param>
        /// <returns>The result</returns>
        [Operator]
        [Metadata("flt.library.base.generic.greaterthanequal", ">=", "Generic",
            Author = "Seldavik",
            Help = "")]
        public bool Apply(TItem item1, TItem item2)
        {
            // For floats, a NaN operand makes the result false even when both inputs are NaN.
            return function(item1, item2);
        }

        /// <summary>
        /// Checks if item 1 is greater than or equals item 2
        /// </summary>
        /// <returns>The closed function</returns>
        [Operator]
        [Metadata("flt.library.base.generic.greaterthanequal.closed", ">=", "Generic",
            SubCategory = "Closed",
            Author = "Seldavik",
            Help = "")]
        public Func<TItem, TItem, bool> Closed()
        {
            // Hands out the same compiled predicate each time instead of building a new
            // expression.
            return function;
        }
    }
}
