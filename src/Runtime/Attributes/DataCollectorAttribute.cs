/*
 * Marker with no data for a property, field or parameter, at most once per target; only its
 * presence matters.
 */
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Attributes
{
    [ComVisible(false)]
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter, AllowMultiple = false)]
    public class DataCollectorAttribute : Attribute
    {
        public DataCollectorAttribute()
        {
        }
    }
}
