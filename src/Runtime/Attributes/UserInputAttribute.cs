/*
 * Data-free marker for classes, methods and properties; since AllowMultiple is not set, each
 * target may carry it only once.
 */
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Attributes
{
    [ComVisible(false)]
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Property)]
    public class UserInputAttribute : Attribute
    {
        public UserInputAttribute()
        {
        }
    }
}
