/*
 * Extension helpers for lists: cyclic reads that pass an offset index and list.Count to
 * Utilities.InfiniteModIndexer, in-place swaps of neighbouring items, and appending of non-null
 * values only.
 */
namespace SeldaVik.Core.Collections
{
    using System.Collections.Generic;
    using System.Runtime.InteropServices;

    [ComVisible(false)]
    public static class ListExtentionMethods
    {
        /// <summary>
        /// Reads the element after index by passing index + 1 and the list's count to
        /// Utilities.InfiniteModIndexer; PreviousCyclic does the same with index - 1.
        /// </summary>
        public static T NextCyclic<T>(this IReadOnlyList<T> list, int index)
        {
            var newIndex = Utilities.InfiniteModIndexer(index + 1, list.Count);
            return list[newIndex];
        }

        public static T PreviousCyclic<T>(this IReadOnlyList<T> list, int index)
        {
            var newIndex = Utilities.InfiniteModIndexer(index - 1, list.Count);
            return list[newIndex];
        }

        public static T ReadCyclic<T>(this IReadOnlyList<T> list, int index)
        {
            var newIndex = Utilities.InfiniteModIndexer(index, list.Count);
            return list[newIndex];
        }

        public static void Swap<T>(this List<T> list, int index1, int index2)
        {
            var indexTmp = list[index1];
            list[index1] = list[index2];
            list[index2] = indexTmp;
        }

        public static bool TrySwapWithPrevious<T>(this List<T> list, T item)
        {
            // IndexOf finds the first equal item, so with duplicates only the first occurrence
            // moves. An item in the first position has no predecessor and returns false.
            var thisIndex = list.IndexOf(item);
            if (thisIndex == -1 || thisIndex == 0)
            {
                return false;
            }

            var prevIndex = thisIndex - 1;
            list.Swap(thisIndex, prevIndex);
            return true;
        }

        public static bool TrySwapWithNext<T>(this List<T> list, T item)
        {
            var thisIndex = list.IndexOf(item);
            // For [a, b, c], swapping b with next gives [a, c, b], while c, being last, returns
            // false and leaves the list as is.
            if (thisIndex == -1 || thisIndex == list.Count - 1)
            {
                return false;
            }

            var nextIndex = thisIndex + 1;
            list.Swap(thisIndex, nextIndex);
            return true;
        }

        /// <summary>
        /// Adds to and returns the same list rather than a new one. A null items array is ignored,
        /// and for non-nullable value types the null test never skips an element.
        /// </summary>
        public static List<T> ConcatNotNull<T>(this List<T> list, params T[] items)
        {
            if (items == null)
            {
                return list;
            }

            for (int i = 0; i < items.Length; i++)
            {
                if (items[i] != null)
                {
                    list.Add(items[i]);
                }
            }

            return list;
        }
    }
}
