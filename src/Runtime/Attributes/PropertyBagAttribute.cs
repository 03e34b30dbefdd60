/*
 * Data-free marker for properties and fields, allowed once per member by default.
 */
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Attributes
{
    [ComVisible(false)]
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class PropertyBagAttribute : Attribute
    {
        public PropertyBagAttribute()
        {
        }
    }
}
