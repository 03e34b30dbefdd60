using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Core.Attributes
{
    /// <summary>
    /// File dialog filter of a path parameter, as "description|pattern" pairs joined by "|".
    /// </summary>
    [ComVisible(false)]
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter, AllowMultiple = false)]
    public class FileFilterAttribute : Attribute
    {
        public readonly string Filter;

        public FileFilterAttribute(string filter)
        {
            this.Filter = filter;
        }
    }
}
