using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Attributes
{
    /// <summary>
    /// This property will expose its data to the hoster of the node as soon as a value is set
    /// NOTE: This is Not fully implemented currently in the compiler and therfore undocumented and unsupported
    /// </summary>
    [ComVisible(false)]
    [AttributeUsage(AttributeTargets.Property)]
    public class DataSinkAttribute : Attribute
    {
        /// <summary>
        /// Marker only, limited to properties; it carries no data.
        /// </summary>
        public DataSinkAttribute()
        {
        }
    }
}
