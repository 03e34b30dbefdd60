/*
 * Keeps recent pushes in a fixed array with the newest at index 0. Push shifts each slot one place
 * right, dropping the last, and ElementCount grows up to the array length.
 */
namespace SeldaVik.Core.Collections
{
    using System;
    using System.Runtime.InteropServices;

    [ComVisible(false)]
    public sealed class PushQueue<T>
    {
        public T[] Data { get; }

        public int ElementCount { get; private set; }

        public PushQueue(int maxElements, T initial)
        {
            this.Data = new T[maxElements];

            for (int i = 0; i < this.Data.Length; i++)
            {
                this.Data[i] = initial;
            }
        }

        public void Push(T element)
        {
            for (int i = this.Data.Length - 1; i > 0; i--)
            {
                this.Data[i] = this.Data[i - 1];
            }

            this.Data[0] = element;

            this.ElementCount++;
            this.ElementCount = Math.Min(this.ElementCount, this.Data.Length);
        }

        public T[] ToArray()
        {
            // Copies only the pushed part, newest first: with room for 3 and pushes a then b, Data
            // is [b, a, initial] and the copy is [b, a].
            var fifoArrayCopy = new T[ElementCount];
            Array.Copy(this.Data, fifoArrayCopy, ElementCount);
            return fifoArrayCopy;
        }
    }
}
