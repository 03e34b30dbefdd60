/*
 * Pairs an instance with a plain reference count that starts at one; AddRef and Release adjust the
 * count and nothing else, so whoever reads ReferenceCount decides when the instance is finished
 * with.
 */
namespace SeldaVik.Core
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public sealed class RefCounter<TItem>
    {
        public RefCounter(TItem instance) 
        {
            this.instance = instance;
            this.refCount = 1;
        }

        public int ReferenceCount 
        { 
            get 
            { 
                return refCount; 
            } 
        }

        public TItem Instance 
        {
            get
            {
                return instance;
            }
        }

        public static implicit operator TItem(RefCounter<TItem> rc) 
        {
            // Reads the instance without changing the count; a null wrapper throws
            // NullReferenceException.
            return rc.instance;
        }

        public void AddRef()
        {
            // increment reference count
            refCount++;
        }

        public void Release()
        {
            // decrement reference count
            refCount--;
        }

        // the reference variables

        private TItem instance;

        private int refCount;
    }
}
