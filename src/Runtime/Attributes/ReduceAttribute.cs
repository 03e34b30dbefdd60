/*
 * Marks a method once with a system name and a MainParameterOrder that defaults to Head. A null
 * name throws ArgumentNullException, and an empty or whitespace-only name throws
 * ArgumentException, both before any field is set.
 */
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Attributes
{
    [ComVisible(false)]
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public class ReduceAttribute : Attribute
    {
        public readonly string SystemName;
        public readonly MainParameterOrder MainParameter;

        public ReduceAttribute(string systemName, MainParameterOrder order = MainParameterOrder.Head)
        {

            if (systemName == null)
                throw new ArgumentNullException("systemName");

            if (string.IsNullOrWhiteSpace(systemName))
                throw new ArgumentException("Cannot be empty or only whitespaces", "systemName");

            SystemName = systemName;
            MainParameter = order;

        }
    }
}
