/*
 * Marks a method once with a system name that must be non-null and must contain a non-whitespace
 * character. A null name throws ArgumentNullException, and a blank name throws ArgumentException.
 */
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Attributes
{
    [ComVisible(false)]
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public class SelfDelegateAttribute : Attribute
    {
        public readonly string SystemName;

        public SelfDelegateAttribute(string systemName)
        {
            if (systemName == null)
                throw new ArgumentNullException("systemName");

            if (string.IsNullOrWhiteSpace(systemName))
                throw new ArgumentException("Cannot be empty or only whitespaces", "systemName");

            SystemName = systemName;
        }
    }
}
