/*
 * Presents a list as if it started at startIndex: index 0 reads objects[startIndex], so with 5
 * objects and a start of 2, Length is 3.
 */
namespace SeldaVik.Core.Collections
{
    using System.Collections.Generic;
    using System.Runtime.InteropServices;

    [ComVisible(false)]
    public sealed class OffsetObjectArray
    {
        private int startIndex;
        private List<object> objects;

        public OffsetObjectArray(List<object> objects, int startIndex)
        {
            this.objects = objects;
            this.startIndex = startIndex;
        }

        public int Length
        {
            get
            {
                return this.objects.Count - this.startIndex;
            }
        }

        public object this[int index]
        {
            get
            {
                return this.objects[index + this.startIndex];
            }
        }

        public T As<T>(int index)
        {
            return (T)this[index];
        }

        public bool ParseBool(int index)
        {
            // The element must be a boxed int for the cast to succeed; any positive value reads as
            // true.
            return this.As<int>(index) > 0;
        }
    }
}
