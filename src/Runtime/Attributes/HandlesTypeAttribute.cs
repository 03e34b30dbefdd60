/*
 * Links a class to a Type; AllowMultiple lets one class list several types, each in its own
 * attribute.
 */
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Attributes
{
    [ComVisible(false)]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class HandlesTypeAttribute : Attribute
    {
        public readonly Type Type;

        public HandlesTypeAttribute(Type type)
        {
            Type = type;
        }
    }
}
