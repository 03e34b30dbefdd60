/*
 * Static helpers: null-tolerant disposal, where the ref forms also clear the caller's variable;
 * disposal of whole arrays or sequences; swapping two variables; wrapping an index into a range; a
 * null-or-empty check for read-only lists; and a cleared memory allocation.
 */
using System;
using System.Collections.Generic;

namespace SeldaVik.Core
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public static partial class Utilities
    {
        public static void SafeDispose<T>(ref T disposable) where T : IDisposable
        {
            if (disposable != null)
            {
                disposable.Dispose();
                // Clearing through ref keeps the caller from disposing the same object twice
                // through this variable.
                disposable = default(T);
            }
        }

        /// <summary>
        /// Disposes the object if there is one; the caller's variable keeps its value.
        /// </summary>
        public static void SafeDispose(this IDisposable disposable)
        {
            if (disposable != null)
            {
                disposable.Dispose();
            }
        }

        public static void SafeDisposeAll<T>(this T[] disposableArray) where T : IDisposable
        {
            if (disposableArray == null)
            {
                return;
            }

            for (int i = 0; i < disposableArray.Length; i++)
            {
                // Passing each element by ref also clears its slot, so afterwards the array holds
                // only default values.
                SafeDispose(ref disposableArray[i]);
            }
        }

        public static void SafeDisposeAll<T>(IEnumerable<T> disposables) where T : IDisposable
        {
            if (disposables == null)
            {
                return;
            }

            foreach (var disposable in disposables)
            {
                // A foreach variable cannot be passed by ref, so a local copy is used; the items
                // are disposed but the collection still holds them.
                T item = disposable;
                SafeDispose(ref item);
            }
        }

        public static void Swap<T>(ref T item1, ref T item2)
        {
            T temp = item1;
            item1 = item2;
            item2 = temp;
        }

        /// <summary>
        /// Maps any index onto 0 to count-1 cyclically, so a caller can step past either end of a
        /// list. With count 5, the index 7 gives 2, -1 gives 4, -5 gives 0 and -7 gives 3; a count
        /// of 0 always gives 0.
        /// </summary>
        public static int InfiniteModIndexer(int index, int count)
        {
            if (count == 0)
            {
                return 0;
            }

            if (index < count)
            {
                if (index >= 0)
                {
                    return index;
                }

                // C# remainder keeps the sign of the dividend, so -7 % 5 is -2, and adding count
                // gives 3.
                var val = index % count;

                if (val == 0)
                {
                    return 0;
                }
                else
                {
                    return val + count;
                }
            }

            return index % count;
        }

        public static void DisposeIfNeeded(this object obj) 
        {
            // Objects that do not implement IDisposable are left untouched.
            if (obj != null && obj is IDisposable)
            {
                ((IDisposable)obj).Dispose();
            }
        }

        public static void DisposeIfNeeded(ref object obj) 
        {
            DisposeIfNeeded(obj);
            // Clears the caller's variable after disposing it.
            obj = null;
        }

        public static bool IsNullOrEmpty<TItem>(IReadOnlyList<TItem> list) 
        {
            if (list == null)
            {
                return true;
            }

            return list.Count == 0;
        }

        public static IntPtr AllocateMemoryZero(int sizeInBytes, int align = 16)
        {
            // Passes the size and alignment (16 by default) to AllocateMemory, then passes the
            // same pointer and size to ClearMemory before returning the pointer.
            IntPtr memory = AllocateMemory(sizeInBytes, align);
            ClearMemory(memory, sizeInBytes);
            return memory;
        }
    }
}
