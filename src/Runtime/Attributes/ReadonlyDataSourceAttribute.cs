using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Attributes
{
    /// <summary>
    /// This property will take data from the hoster of the node and is exposed
    /// as readonly data in the network
    /// </summary>
    [ComVisible(false)]
    [AttributeUsage(AttributeTargets.Field)]
    public class ReadonlyDataSourceAttribute : Attribute
    {
        /// <summary>
        /// Marker only; allowed on fields alone, unlike the property-based sink attributes.
        /// </summary>
        public ReadonlyDataSourceAttribute()
        {
        }
    }
}
