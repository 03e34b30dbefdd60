/*
 * Wraps a value and raises Changed only when an assignment differs from the stored value, as
 * decided by T's IEquatable Equals; the implicit conversion lets the wrapper be used wherever a T
 * is expected.
 */
using System;

namespace SeldaVik.Core
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public sealed class ChangedProperty<T>
        where T : IEquatable<T>
    {
        public ChangedProperty(T initial)
        {
            this.value = initial;
        }

        public event EventHandler Changed;

        public T Value
        {
            get
            {
                return this.value;
            }
            set
            {
                // A null stored value counts as changed by any non-null assignment; otherwise
                // T.Equals decides, so an equal value is absorbed without an event.
                if (this.value == null ? value != null : !this.value.Equals(value)) 
                {
                    this.value = value;
                    if (Changed != null) 
                    {
                        // The event fires after the field is updated, so a handler reading Value
                        // sees the new value.
                        Changed(this, EventArgs.Empty);
                    }
                }
            }
        }

        public static implicit operator T(ChangedProperty<T> p) 
        {
            // Converting a null wrapper throws NullReferenceException.
            return p.value;
        }

        private T value;
    }
}
