/*
 * Keeps live lists of registered resources, resource views and shaders, and forwards every
 * registration and removal to the attached listeners. Register and RegisterView add the object
 * first and then notify, so listeners already see it in the lists. RegisterShader does the reverse
 * and notifies before adding. The unregister methods notify before removing, so the object is
 * still listed during the callback. All register and unregister calls run under one lock, and
 * listener callbacks run inside it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using SharpDX.Direct3D11;

namespace SeldaVik.Graphics.Direct3D11
{
    [ComVisible(false)]
    public sealed class ResourceTracker
    {
        List<Resource> resources = new List<Resource>();
        List<ResourceView> resourceViews = new List<ResourceView>();
        List<DeviceChild> shaders = new List<DeviceChild>();

        List<IResourceTrackerListener> listeners = new List<IResourceTrackerListener>();
        Object syncRoot = new Object();

        public void AttachListener(IResourceTrackerListener listener)
        {
            this.listeners.Add(listener);
        }

        public void DetachListener(IResourceTrackerListener listener)
        {
            this.listeners.Remove(listener);
        }

        /// <summary>
        /// Returns the live list, not a copy, so it changes as objects are registered or removed.
        /// </summary>
        public IReadOnlyList<Resource> Resources { get { return this.resources; } }

        public IReadOnlyList<ResourceView> ResourceViews { get { return this.resourceViews; } }

        public IReadOnlyList<DeviceChild> Shaders { get { return this.shaders; } }

        public void RegisterView(ResourceView view, String name = "")
        {
            lock (this.syncRoot)
            {
                this.resourceViews.Add(view);

                foreach (var listener in this.listeners)
                    listener.ResourceViewAdded(view);
            }
        }

        public void UnRegisterView(ResourceView view)
        {
            lock (this.syncRoot)
            {
                // A null view returns early without notifying anyone; a view that was never
                // registered still triggers the notifications.
                if (view == null) return;

                foreach (var listener in this.listeners)
                    listener.ResourceViewRemoved(view);

                this.resourceViews.Remove(view);
            }
        }

        public void RegisterShader(DeviceChild shader)
        {
            lock (this.syncRoot)
            {
                foreach (var listener in this.listeners)
                    listener.ShaderAdded(shader);

                this.shaders.Add(shader);
            }
        }

        public void UnRegisterShader(DeviceChild shader)
        {
            lock (this.syncRoot)
            {
                if (shader == null) return;

                foreach (var listener in this.listeners)
                    listener.ShaderRemoved(shader);

                this.shaders.Remove(shader);
            }
        }

        public void Register(Resource resource, String name = "")
        {
            lock (this.syncRoot)
            {
                this.resources.Add(resource);

                foreach (var listener in this.listeners)
                    listener.ResourceAdded(resource);
            }
        }

        public void UnRegister(Resource resource)
        {
            lock (this.syncRoot)
            {
                if (resource == null) return;

                foreach (var listener in this.listeners)
                    listener.ResourceRemoved(resource);

                // List.Remove drops only the first occurrence, so a resource registered twice
                // stays listed once.
                this.resources.Remove(resource);
            }
        }
    }

}
