using System;
using System.Linq.Expressions;
using System.Runtime.InteropServices;
using SeldaVik.Core;
using SeldaVik.Core.Reflection;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Generic
{
    /// <summary>
    /// The less-than-or-equal predicate is compiled once here and reused for every evaluation.
    /// </summary>
    [Stateful]
    [ComVisible(false)]
    public class LessThanEqual<TItem>
    {
        Func<TItem, TItem, bool> function;

        public LessThanEqual()
        {
            // The delegate is built up front, so an unsupported operand type fails when the node
            // is created, not at evaluation.
            function = BinaryOperatorBuilder.BuildPredicateOperator<TItem>((p1, p2) =>
                                                                           Expression.LessThanOrEqual(p1, p2));
        }

        /// <summary>
        /// Checks if item 1 is less than or equals item 2
        /// </summary>
        /// <param name="item1">First item to compare, connections only</param>
        /// <param name="item2">Second item to compare, connections only</param>
        /// <returns>The result</returns>
        [Operator]
        [Metadata("flt.library.base.generic.lessthanequal", "<=", "Generic",
            Author = "Seldavik",
            Help = "")]
        public bool Apply(TItem item1, TItem item2)
        {
            // For floats, any NaN operand gives false, so <= is not simply the inverse of >.
            return function(item1, item2);
        }

        /// <summary>
        /// Checks if item 1 is less than or equals item 2
        /// </summary>
        /// <returns>The closed function</returns>
        [Operator]
        [Metadata("flt.library.base.generic.lessthanequal.closed", "<=", "Generic",
            SubCategory = "Closed",
            Author = "Seldavik",
            Help = "")]
        public Func<TItem, TItem, bool> Closed()
        {
            // Returns the cached delegate rather than compiling a new one per call.
            return function;
        }
    }
}
