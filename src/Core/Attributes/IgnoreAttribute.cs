/*
 * Declares an attribute that holds no data; without AttributeUsage it may mark any target.
 */
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Core.Attributes
{
    [ComVisible( false )]
    public sealed class IgnoreAttribute : Attribute
    {
        public IgnoreAttribute()
        {
        }
    }
}
