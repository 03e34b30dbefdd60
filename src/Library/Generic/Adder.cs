/*
 * Wraps addition for any item type: the constructor builds an add delegate once from
 * System.Linq.Expressions.Expression.Add, Add applies it to two items, and Closed hands out that
 * same delegate.
 */
using System;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Reflection;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Generic
{
    [Stateful]
	[System.Runtime.InteropServices.ComVisible(false)]
    public class Adder<TItem>
    {
        /// <summary>
        /// Built once in the constructor and shared by Add and Closed, so calls do no per-call
        /// construction.
        /// </summary>
        private Func<TItem, TItem, TItem> function;

        public Adder()
        {
            function = BinaryOperatorBuilder.BuildBinaryOperator<TItem>(System.Linq.Expressions.Expression.Add);
        }

        [Metadata("flt.library.base.generic.add", "+", "Generic",
            Author = "Seldavik",
            Help = "Adds two items")]
        [Operator(false)]
        public TItem Add(TItem item1, TItem item2)
        {
            return function(item1, item2);
        }

        [Metadata("flt.library.base.generic.add.closed", "+", "Generic",
            SubCategory = "Closed", Author = "Seldavik",
            Help = "Adds two items",
            HeaderKey = "LambdaFunction")]
        [Operator(false)]
        public Func<TItem, TItem, TItem> Closed()
        {
            return function;
        }
    }
}
