/*
 * A growable list of structs that keeps its items in the first Count slots of an array and doubles
 * the array when it runs out of room. Removals only lower the count or shift later items down.
 * They never shrink or clear the array, so InternalArray may hold old values past Count. The
 * indexer checks bounds against the array, not against Count.
 */
namespace SeldaVik.Core.Collections
{
    using System;
    using System.Runtime.InteropServices;

    [ComVisible(false)]
    public sealed class StructList<T>
        where T : struct
    {
        private const int DefaultInitialCapcity = 16;
        private int count;
        private T[] internalArray;

        public StructList(int initialCapacity)
        {
            if (initialCapacity < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(initialCapacity), "initial capacity must be at least 1");
            }

            // A capacity of at least 1 is required because growth works by doubling, which could
            // never get past zero.
            this.internalArray = new T[initialCapacity];
        }

        public StructList() : this(DefaultInitialCapcity)
        {
        }

        public int Count
        {
            get
            {
                return this.count;
            }
        }

        public int Capacity
        {
            get
            {
                return this.internalArray.Length;
            }
        }

        public T[] InternalArray
        {
            get
            {
                return this.internalArray;
            }
        }

        public T this[int index]
        {
            get
            {
                return this.internalArray[index];
            }

            set
            {
                this.internalArray[index] = value;
            }
        }

        public void Add(T item)
        {
            if (this.count == this.internalArray.Length)
            {
                this.CheckCapacity(this.count + 1);
            }

            this.internalArray[this.count++] = item;
        }

        /// <summary>
        /// Taking the item by ref spares a copy on the call, but the list stores its own copy, so
        /// later changes to item don't reach it.
        /// </summary>
        public void AddRef(ref T item)
        {
            if (this.count == this.internalArray.Length)
            {
                this.CheckCapacity(this.count + 1);
            }

            this.internalArray[this.count++] = item;
        }

        public void AddRange(T[] items, int startOffset, int elementCount)
        {
            if (elementCount < 0)
            {
                throw new ArgumentOutOfRangeException("elementCount", "must be greater or equal than 0");
            }

            if (startOffset + elementCount > items.Length)
            {
                throw new ArgumentOutOfRangeException("elementCount", "element count must be lower than array size");
            }

            // For example, adding 40 items to a list with count 10 and capacity 16 needs 50 slots,
            // so the array grows from 16 to 32 to 64.
            if (this.count + elementCount > this.internalArray.Length)
            {
                this.CheckCapacity(this.count + elementCount);
            }

            for (int i = 0; i < elementCount; i++)
            {
                this.internalArray[this.count++] = items[i + startOffset];
            }
        }

        public void AddRange(T[] items)
        {
            this.AddRange(items, 0, items.Length);
        }

        /// <summary>
        /// The removed value stays in the array until the next Add overwrites it.
        /// </summary>
        public void RemoveLast()
        {
            if (this.count > 0)
            {
                this.count--;
            }
        }

        public void RemoveAt(int index)
        {
            if (count == 0)
            {
                return;
            }

            if (index < 0 || index >= count)
            {
                throw new ArgumentOutOfRangeException("index", "must be within 0 and count -1");
            }

            // Shifts every later item one slot left, so the cost grows with the number of items
            // after index.
            for (int i = index; i < count - 1; i++)
            {
                this.internalArray[i] = this.internalArray[i + 1];
            }

            this.count--;
        }

        public void Clear()
        {
            this.count = 0;
        }

        /// <summary>
        /// Only grows the array. A size at or below the current capacity leaves it as it is, and a
        /// larger one rounds up by doubling, so asking for 20 on capacity 16 gives 32.
        /// </summary>
        public void SetCapacity(int newSize)
        {
            this.CheckCapacity(newSize);
        }

        private void CheckCapacity(int newSize)
        {
            if (newSize < 1)
            {
                throw new ArgumentOutOfRangeException("newSize", "size must be at least 1");
            }

            var newCapacity = this.internalArray.Length;
            while (newSize > newCapacity)
            {
                newCapacity *= 2;
            }

            if (newCapacity != this.internalArray.Length)
            {
                var newBuffer = new T[newCapacity];
                // Only the first count items are carried over into the new array.
                Array.Copy(this.internalArray, newBuffer, this.count);
                this.internalArray = newBuffer;
            }
        }
    }
}
