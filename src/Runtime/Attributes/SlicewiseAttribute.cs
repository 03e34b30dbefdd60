/*
 * Marks a method once with an AlwaysRun flag, which stays false unless true is passed.
 */
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Attributes
{
    [ComVisible(false)]
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public class SlicewiseAttribute : Attribute
    {
        public readonly bool AlwaysRun;
        public SlicewiseAttribute(bool alwaysRun = false)
        {
            AlwaysRun = alwaysRun;
        }
    }
}
