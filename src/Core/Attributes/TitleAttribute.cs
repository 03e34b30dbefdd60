/*
 * A marker attribute with no data; without AttributeUsage it applies once to any target.
 */
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Core.Attributes
{
    [ComVisible( false )]
    public sealed class TitleAttribute : Attribute
    {
        public TitleAttribute()
        {
        }
    }
}
