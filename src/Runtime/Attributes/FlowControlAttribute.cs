/*
 * Marks a method once with a Name and a Default flag; written with no arguments it gets "Apply"
 * and true. @default escapes the C# keyword.
 */
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Attributes
{
    [ComVisible(false)]
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public class FlowControlAttribute : Attribute
    {
        public readonly bool Default;
        public readonly string Name;

        public FlowControlAttribute(string name = "Apply", bool @default = true)
        {
            Name = name;
            Default = @default;
        }
    }
}
