using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Attributes
{
    /// <summary>
    /// This property will take events from the hoster of the node and notify other nodes upon change (delta messages)
    /// </summary>
    [ComVisible(false)]
    [AttributeUsage(AttributeTargets.Property)]
    public class EventSinkAttribute : Attribute
    {
        /// <summary>
        /// Marker only, limited to properties.
        /// </summary>
        public EventSinkAttribute()
        {
        }
    }
}
