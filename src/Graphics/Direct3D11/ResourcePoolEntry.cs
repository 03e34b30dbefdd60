/*
 * Holds one pooled resource, the description it was built for, and the lock flag that ResourcePool
 * checks before reusing it.
 */
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11
{
    [ComVisible(false)]
    public sealed class ResourcePoolEntry<TResource, TDesc>
    {
        private bool isLocked;
        private TResource resource;
        private TDesc description;

        public ResourcePoolEntry(TDesc description, TResource resource, bool isLocked)
        {
            this.description = description;
            this.resource = resource;
            this.isLocked = isLocked;
        }

        public void Lock()
        {
            this.isLocked = true;
        }
        /// <summary>
        /// Marks the entry free, so the next Lock with an equal description may hand out the same
        /// resource.
        /// </summary>
        public void Unlock()
        {
            this.isLocked = false;
        }
        public TDesc Description { get { return this.description; } }
        public bool IsLocked { get { return this.isLocked; } }
        public TResource Resource { get { return resource; } }

        /// <summary>
        /// Lets an entry be used wherever the resource is expected; converting a null entry throws
        /// NullReferenceException.
        /// </summary>
        public static implicit operator TResource(ResourcePoolEntry<TResource, TDesc> entry)
        {
            return entry.resource;
        }
    }

}
