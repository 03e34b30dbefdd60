/*
 * Marks a method once with an AlwaysRun flag, which is false unless the attribute is written with
 * true.
 */
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Attributes
{
    [ComVisible(false)]
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public class OperatorAttribute : Attribute
    {
        public readonly bool AlwaysRun;
        public OperatorAttribute(bool alwaysRun = false)
        {
            AlwaysRun = alwaysRun;
        }
    }
}
