/*
 * Data-free marker for methods, at most once per method; only its presence carries meaning.
 */
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Attributes
{
    [ComVisible(false)]
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public class IfAnyChangedAttribute : Attribute
    {
        public IfAnyChangedAttribute()
        {
        }
    }
}
