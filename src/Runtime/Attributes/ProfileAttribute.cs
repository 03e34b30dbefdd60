/*
 * Data-free marker with no AttributeUsage, so default targets apply.
 */
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Attributes
{
    [ComVisible(false)]
    public class ProfileAttribute : Attribute
    {
        public ProfileAttribute()
        {
        }
    }

}
