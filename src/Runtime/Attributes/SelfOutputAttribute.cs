/*
 * Gives a method an output name, "Output" when none is passed. A null argument is stored unchecked
 * in the lowercase public field.
 */
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Attributes
{
    [ComVisible(false)]
    [AttributeUsage(AttributeTargets.Method)]
    public class SelfOutputAttribute : Attribute
    {
        public readonly string name;

        public SelfOutputAttribute(string name)
        {
            this.name = name;
        }

        public SelfOutputAttribute()
            :this("Output")
        {

        }
    }
}
