using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Attributes
{
    /// <summary>
    /// This property will never be exposed as pin
    /// NOTE: This is Not fully implemented currently in the compiler and therfore undocumented and unsupported
    /// </summary>
    [ComVisible(false)]
    [AttributeUsage(AttributeTargets.Property)]
    public class EventSourceAttribute : Attribute
    {
        /// <summary>
        /// Marker only, limited to properties; it carries no data.
        /// </summary>
        public EventSourceAttribute()
        {
        }
    }
}
