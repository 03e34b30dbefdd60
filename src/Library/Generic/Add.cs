using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using SeldaVik.Core;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Generic
{
    [FunctionLibrary("Generics")]
    [ComVisible(false)]
    public static class Add
    {
        /// <summary>
        /// Performs a comparison between two elements
        /// </summary>
        /// <param name="input1">Input 1</param>
        /// <param name="input2">Input 2</param>
        /// <returns>The difference between our ordering</returns>
        [Operator]
        [Slicewise(false)]
        [Metadata("flt.library.base.generics.compareto", "CompareTo", "Generic",
            Author = "Seldavik",
            Help = "Performs a comparison between two elements")]
        public static int CompareTo<TItem>(TItem input1, TItem input2) where TItem : IComparable<TItem>
        {
            // For a value type the null checks are always false, so they only apply when TItem is
            // a reference type.
            if (input1 == null || input2 == null)
            {
                // A null on either side is treated as equal, returning 0 instead of throwing.
                return 0;
            }

            return input1.CompareTo(input2);
        }

        /// <summary>
        /// Cheacks if a colleciton contains an item
        /// </summary>
        /// <param name="input">The input list</param>
        /// <param name="item">Itme to search for</param>
        /// <returns>Returns true if item is found</returns>
        [Operator]
        [Metadata("flt.library.base.generics.contains", "Contains", "Generic",
            Author = "Seldavik",
            Help = "Cheacks if a collection contains an item")]
        public static bool Contains<TItem>(IReadOnlyList<TItem> input, TItem item)
        {
            if (input == null)
            {
                return false;
            }

            // Uses LINQ Contains, which compares items with the default equality comparer.
            return input.Contains(item);
        }

        /// <summary>
        /// Returns item count inside a collection
        /// </summary>
        /// <param name="input">The input list</param>
        /// <returns>The item count</returns>
        [Operator]
        [Metadata("flt.library.base.generics.count", "Count", "Generic",
            Author = "Seldavik",
            Help = "Returns item count inside a collection")]
        public static int Count<TItem>(IReadOnlyList<TItem> input)
        {
            if (input == null)
            {
                return 0;
            }

            return input.Count;
        }

        /// <summary>
        /// Returns item at the specified index
        /// </summary>
        /// <param name="input">The input list</param>
        /// <param name="index">Index of the input list</param>
        /// <returns>The item at the index</returns>
        [Operator]
        [Metadata("flt.library.base.generics.elementat", "ElementAt", "Generic",
            Author = "Seldavik",
            Help = "Returns item at the specified index")]
        public static TItem ElementAt<TItem>(IReadOnlyList<TItem> input, int index)
        {
            // A null or empty list returns default(TItem), so the index is never used against an
            // empty list.
            if (Utilities.IsNullOrEmpty(input))
            {
                return default(TItem);
            }

            // The index wraps, so an out-of-range or negative index maps onto an existing element
            // rather than throwing.
            return input[Utilities.InfiniteModIndexer(index, input.Count)];
        }

        /// <summary>
        /// Forces this element to run every frame, unless the enabled pin is set to false
        /// </summary>
        /// <param name="input">Input</param>
        [Operator(true)]
        [FlowControl("Enabled", true)]
        [Metadata("flt.library.base.generics.forceupdate", "ForceUpdate", "Generic",
            Author = "Seldavik",
            Help = "Forces this element to run every frame, unless the enabled pin is set to false")]
        public static void ForceUpdate<TItem>(TItem input)
        {
        }
    }
}
