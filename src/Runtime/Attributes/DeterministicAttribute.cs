/*
 * Data-free marker for classes, methods and properties; whether it is present is its only
 * information.
 */
using System.Runtime.InteropServices;
using System;

namespace SeldaVik.Runtime.Attributes
{
    [ComVisible(false)]
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Property)]
    public class DeterministicAttribute : Attribute
    {
        public DeterministicAttribute()
        {
        }
    }
}
