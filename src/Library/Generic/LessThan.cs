using System;
using System.Linq.Expressions;
using System.Runtime.InteropServices;
using SeldaVik.Core;
using SeldaVik.Core.Reflection;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Generic
{
    /// <summary>
    /// Compiles the less-than predicate once per instance and keeps it for every later evaluation.
    /// </summary>
    [Stateful]
    [ComVisible(false)]
    public class LessThan<TItem>
    {
        Func<TItem, TItem, bool> function;

        public LessThan()
        {
            // A type with no less-than operator fails here, when the node is constructed.
            function = BinaryOperatorBuilder.BuildPredicateOperator<TItem>((p1, p2) => Expression.LessThan(p1, p2));
        }

        /// <summary>
        /// Checks if item 1 is less than item 2
        /// </summary>
        /// <param name="item1">First item to compare, connections only</param>
        /// <param name="item2">Second item to compare, connections only</param>
        /// <returns>The result</returns>
        [Operator]
        [Metadata("flt.library.base.generic.lessthan", "<", "Generic",
            Author = "Seldavik",
            Help = "")]
        public bool Apply(TItem item1, TItem item2)
        {
            // A NaN float operand makes this false, following the standard numeric rules.
            return function(item1, item2);
        }

        /// <summary>
        /// Checks if item 1 is less than item 2
        /// </summary>
        /// <returns>The closed function</returns>
        [Operator]
        [Metadata("flt.library.base.generic.lessthan.closed", "<", "Generic",
            SubCategory = "Closed",
            Author = "Seldavik",
            Help = "")]
        public Func<TItem, TItem, bool> Closed()
        {
            // Returns the cached predicate, so callers share the delegate built in the
            // constructor.
            return function;
        }
    }
}
