using System;
using System.Linq.Expressions;
using System.Runtime.InteropServices;
using SeldaVik.Core;
using SeldaVik.Core.Reflection;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Generic
{
    /// <summary>
    /// The comparison delegate is compiled once per instance and kept for the lifetime of the node.
    /// </summary>
    [Stateful]
    [ComVisible(false)]
    public class GreaterThan<TItem>
    {
        Func<TItem, TItem, bool> function;

        public GreaterThan()
        {
            // Building a predicate takes the operand type from TItem, so a type with no
            // greater-than operator fails when the node is created.
            function = BinaryOperatorBuilder.BuildPredicateOperator<TItem>((p1, p2) => Expression.GreaterThan(p1, p2));
        }

        /// <summary>
        /// Checks if item 1 is greater than item 2
        /// </summary>
        /// <param name="item1">First item to compare, connections only</param>
        /// <param name="item2">Second item to compare, connections only</param>
        /// <returns>The result</returns>
        [Operator]
        [Metadata("flt.library.base.generic.greaterthan", ">", "Generic",
            Author = "Seldavik",
            Help = "")]
        public bool Apply(TItem item1, TItem item2)
        {
            // Comparisons return false when either float operand is NaN, following the standard
            // numeric rules.
            return function(item1, item2);
        }

        /// <summary>
        /// Checks if item 1 is greater than item 2
        /// </summary>
        /// <returns>The closed function</returns>
        [Operator]
        [Metadata("flt.library.base.generic.greaterthan.closed", ">", "Generic",
            SubCategory = "Closed",
            Author = "Seldavik",
            Help = "")]
        public Func<TItem, TItem, bool> Closed()
        {
            // Returns the cached predicate, so repeated requests share one compiled delegate.
            return function;
        }
    }
}
