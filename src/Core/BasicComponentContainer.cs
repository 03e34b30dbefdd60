/*
 * Keeps component objects in a list and lets callers test for, fetch, add and dispose them by
 * type. Every lookup is a linear scan that compares each item's exact runtime type with typeof(T).
 * A component stored as a subclass therefore does not match a lookup by its base class, and a
 * lookup by interface never matches.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SeldaVik.Core
{
    [ComVisible(false)]
    public class BasicComponentContainer
    {
        private List<object> components      = new List<object>();

        public bool HasComponent<T>()
        {
            for (int i = 0; i < components.Count; ++i)
            {
                if (components[i].GetType() == typeof(T))
                {
                    return true;
                }
            }
            return false;
        }

        public T GetComponent<T>()
        {
            for (int i = 0; i < components.Count; ++i)
            {
                if (components[i].GetType() == typeof(T))
                {
                    return (T)components[i];
                }
            }
            // A miss throws here instead of returning a default value, so call HasComponent first
            // when the component may be absent.
            throw new InvalidOperationException(string.Format("Component of type {0} was not found", typeof(T)));
        }

        public void AddComponent<T>(T component)
        {
            for (int i = 0; i < components.Count; ++i)
            {
                // The duplicate check uses typeof(T), not the runtime type of the argument.
                if (components[i].GetType() == typeof(T))
                {
                    throw new InvalidOperationException(string.Format("Component of type {0} already exists", typeof(T)));
                }
            }
            components.Add(component);
        }

        /// <summary>
        /// Hands each component to Utilities.DisposeIfNeeded before emptying the list.
        /// </summary>
        public void ClearComponents()
        {
            for (int i = 0; i < components.Count; i++)
                Utilities.DisposeIfNeeded(components[i]);

            components.Clear();
        }
    }
}
