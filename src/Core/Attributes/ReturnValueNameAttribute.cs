using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Core.Attributes
{
    /// <summary>
    /// Names the output pin that carries a method's return value.
    /// </summary>
    [ComVisible(false)]
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public sealed class ReturnValueNameAttribute : Attribute
    {
        public readonly string Name;

        public ReturnValueNameAttribute(string name)
        {
            Name = name;
        }
    }
}
