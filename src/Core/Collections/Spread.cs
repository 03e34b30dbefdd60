/*
 * Holds a sequence as a backing array plus a slice count, where the array may be longer than the
 * count. Setting SliceCount only ever grows the array, so slots past the count keep their old
 * values. Those values come back into view when the count rises again. The indexer and GetSliceRef
 * pass any integer index and the slice count to Utilities.InfiniteModIndexer. Enumeration and
 * CopyTo cover exactly the first SliceCount slots.
 */
namespace SeldaVik.Core.Collections
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.InteropServices;

    [ComVisible(false)]
    public sealed class Spread<T> : IReadOnlyList<T>, ICollection, ICloneable, ISliceCount
    {
        private T[] buffer = new T[0];
        private int sliceCount;

        public Spread()
        {
        }

        public Spread(T[] buffer, int sliceCount)
        {
            // Adopts the given array without copying, so the caller and the spread share it; Set
            // does the same.
            this.buffer = buffer;
            this.sliceCount = sliceCount;
        }

        public Spread(int initialSize)
        {
            if (initialSize < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(initialSize), "must be greater or equal than zero");
            }

            // Goes through the property so the buffer is resized to initialSize.
            this.SliceCount = initialSize;
        }

        public void Set(T[] buffer, int sliceCount)
        {
            this.buffer = buffer;
            this.sliceCount = sliceCount;
        }

        public void SetScalar(T value)
        {
            // Setting the count first makes sure the buffer has at least one slot before it is
            // written.
            this.SliceCount = 1;
            this.buffer[0] = value;
        }

        public Spread(IEnumerable<T> initialData)
        {
            if (initialData == null)
                throw new ArgumentNullException(nameof(initialData));

            this.buffer = initialData.ToArray();
            this.sliceCount = buffer.Length;
        }

        public int SliceCount
        {
            get
            {
                return sliceCount;
            }

            set
            {
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException(nameof(value), "must be greater or equal than zero");
                }

                if (value > this.buffer.Length)
                {
                    // Array.Resize allocates a new array and copies the old contents. A Buffer
                    // reference or slice ref taken earlier then no longer points at the spread's
                    // storage.
                    Array.Resize(ref this.buffer, value);
                }

                this.sliceCount = value;
            }
        }

        public int Count
        {
            get
            {
                return this.sliceCount;
            }
        }

        public int Capacity
        {
            get
            {
                return this.buffer.Length;
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return this.buffer.Take(this.sliceCount).GetEnumerator();

        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        public void CopyTo(Array array, int index)
        {
            Array.Copy(this.buffer, 0, array, index, this.sliceCount);
        }

        public bool ComparePerElement(Spread<T> other)
        {
            return SpreadUtilities.CompareValue(this, other);
        }

        public bool IsDefault
        {
            get { return true; }
        }

        public T[] Buffer
        {
            get
            {
                // Exposes the backing array itself, which may be longer than Count; writes to it
                // change the spread.
                return this.buffer;
            }
        }

        public object SyncRoot
        {
            get
            {
                return new object();
            }
        }

        public bool IsSynchronized
        {
            get
            {
                return false;
            }
        }

        public T this[int i]
        {
            get
            {
                return this.buffer[Utilities.InfiniteModIndexer(i, this.sliceCount)];
            }

            set
            {
                this.buffer[Utilities.InfiniteModIndexer(i, this.sliceCount)] = value;
            }
        }

        public ref T GetSliceRef(int i)
        {
            return ref this.buffer[Utilities.InfiniteModIndexer(i, this.sliceCount)];
        }

        public object Clone()
        {
            // The new spread gets its own buffer with the same count before AssignFrom fills it
            // from this one.
            var newSpread = new Spread<T>(this.sliceCount);
            newSpread.AssignFrom(this);
            return newSpread;
        }

        public static Spread<T> SingleItem(T item)
        {
            var spread = new Spread<T>(1);
            spread[0] = item;
            return spread;
        }

        public static Spread<T> SingleItemDefault()
        {
            var spread = new Spread<T>(1);
            spread[0] = default(T);
            return spread;
        }
    }
}
