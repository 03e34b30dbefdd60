/*
 * Data-free marker for structs only, allowed once per struct.
 */
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Attributes
{
    [ComVisible(false)]
    [AttributeUsage(AttributeTargets.Struct, AllowMultiple = false)]
    public class SplitAttribute : Attribute
    {
        public SplitAttribute()
        {
        }
    }
}
