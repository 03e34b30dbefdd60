/*
 * Reports whether a value of any equatable type differs from the one passed on the previous call,
 * keeping that previous value in a field between calls.
 */
using System;
using System.Runtime.InteropServices;

using SeldaVik.Core;

using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;


using SharpDX;

namespace SeldaVik.Library.Animation
{
    [Stateful]
    [OpenGeneric()]
    [ComVisible(false)]
    public class GenericAnimations<T> where T : IEquatable<T>
    {
        bool first = true;
        T previousValue;

        [Metadata("flt.library.base.animation.change", "Change", "Animation", SubCategory = "Generic", Author = "Seldavik", Help = "Indicates that value has changed from the previous frame. \r\nPlease note that this node keeps a reference from previous element (copy in case of struct)")]
        [Slicewise(false), Operator(false)]
        public void Change(T value, out bool output)
        {
            if (first)
            {
                output = true;
            }
            else
            {
                // The first call always reports a change. A null previous value counts as changed
                // only if the new value is non-null. For non-nullable value types the null test is
                // false and Equals decides.
                output = previousValue == null ? value != null : !previousValue.Equals(value);
            }

            first = false;
            previousValue = value;
        }
    }
}
