/*
 * Attaches a single StringType value to a property, field or parameter, at most once per target;
 * the value is set in the constructor and cannot change afterward.
 */
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Attributes
{
    [ComVisible(false)]
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter, AllowMultiple = false)]
    public class StringTypeAttribute : Attribute
    {
        public readonly StringType StringType;

        public StringTypeAttribute(StringType type)
        {
            this.StringType = type;
        }
    }
}
