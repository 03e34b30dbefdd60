/*
 * Keeps a list of entries, each pairing a description with a resource built by the constructor
 * delegate, and marks an entry locked while it is in use. Lock reuses the first unlocked entry
 * with an equal description, or else builds a new resource that starts locked. Unlock frees
 * entries by resource identity, Clean disposes and drops free entries, and Dispose releases
 * everything. Lock, Unlock and Clean serialise on syncRoot.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11
{
    /// <summary>
    /// Defines a pool for resources
    /// </summary>
    [ComVisible(false)]
    public sealed class ResourcePool<TResource, TDesc> : IDisposable
        where TResource : class, IDisposable
        where TDesc : IEquatable<TDesc>
    {
        private Func<TDesc, TResource> resourceConstructor;
        private object syncRoot = new Object();
        private List<ResourcePoolEntry<TResource, TDesc>> resourceList = new List<ResourcePoolEntry<TResource, TDesc>>();

        public ResourcePool(Func<TDesc, TResource> resourceConstructor)
        {
            this.resourceConstructor = resourceConstructor;
        }

        /// <summary>
        /// The scan is linear in insertion order, so the oldest matching free entry wins. Example:
        /// Lock(a) twice without an Unlock returns two distinct resources; after the first is
        /// unlocked, a third Lock(a) returns that first resource again. The constructor delegate
        /// runs while syncRoot is held.
        /// </summary>
        public ResourcePoolEntry<TResource, TDesc> Lock(TDesc description)
        {
            lock (this.syncRoot)
            {
                for (int i = 0; i < this.resourceList.Count; i++)
                {
                    if (this.resourceList[i].IsLocked) continue;

                    TDesc Ldesc = this.resourceList[i].Description;
                    if (Ldesc.Equals(description))
                    {
                        this.resourceList[i].Lock();
                        return this.resourceList[i];
                    }
                }

                // create new resource
                var ret = new ResourcePoolEntry<TResource, TDesc>(description, this.resourceConstructor(description), true);
                this.resourceList.Add(ret);

                return ret;
            }
        }

        /// <summary>
        /// Simply unlocks a resource, if the resource is not tracked, no action is done
        /// </summary>
        public void Unlock(TResource resource)
        {
            lock (this.syncRoot)
            {
                for (int i = 0; i < this.resourceList.Count; i++)
                {
                    // Matches by reference, not by description, so only the exact object handed
                    // out is freed. The loop does not stop at the first match.
                    if (Object.ReferenceEquals(this.resourceList[i].Resource, resource))
                        this.resourceList[i].Unlock();
                }
            }
        }

        /// <summary>
        /// Removes all resource which are not locked
        /// </summary>
        public void Clean()
        {
            var freeResources = new List<ResourcePoolEntry<TResource, TDesc>>();
            lock (this.syncRoot)
            {
                for (int i = 0; i < this.resourceList.Count; i++)
                {

                    if (!this.resourceList[i].IsLocked)
                    {
                        this.resourceList[i].Resource.Dispose();
                    }
                    else
                    {
                        freeResources.Add(this.resourceList[i]);
                    }
                }
                // The new list keeps only locked entries; the free ones, already disposed above,
                // are dropped.
                this.resourceList = freeResources;
            }
        }

        /// <summary>
        /// Disposes every resource, locked or not, without taking syncRoot.
        /// </summary>
        public void Dispose()
        {
            for (int i = 0; i < this.resourceList.Count; i++)
            {
                this.resourceList[i].Resource.Dispose();
            }
            this.resourceList.Clear();
        }
    }
}
