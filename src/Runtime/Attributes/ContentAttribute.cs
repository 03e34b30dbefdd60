/*
 * Tags a class or method, inherited by derived types, with a property name and a
 * ContentAttributeType. A null name throws, but an empty name is accepted, because no whitespace
 * check is made.
 */
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Attributes
{
    [ComVisible(false)]
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public class ContentAttribute : Attribute
    {
        public readonly string PropertyName;
        public readonly ContentAttributeType ContentType;

        public ContentAttribute(string propertyName, ContentAttributeType contentType)
        {
            if (propertyName == null)
                throw new ArgumentNullException("propertyName");

            PropertyName = propertyName;
            ContentType = contentType;
        }
    }
}
