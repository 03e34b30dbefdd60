/*
 * Data-free marker for properties, fields and parameters, allowed once per target; it stores
 * nothing.
 */
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Attributes
{
    [ComVisible(false)]
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter, AllowMultiple = false)]
    public class TimeAttribute : Attribute
    {
        public TimeAttribute()
        {
        }
    }
}
