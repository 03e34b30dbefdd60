/*
 * Data-free marker for properties, fields and parameters; without an AllowMultiple setting, each
 * target may carry it only once.
 */
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Attributes
{
    [ComVisible(false)]
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
    public class ParameterAttribute : Attribute
    {
        public ParameterAttribute()
        {
        }
    }
}
