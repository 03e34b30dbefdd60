/*
 * Names a class, once per class. A null name throws ArgumentNullException, while empty or
 * whitespace names are stored as given.
 */
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Attributes
{
    [ComVisible(false)]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class FunctionLibraryAttribute : Attribute
    {
        public readonly string Name;

        public FunctionLibraryAttribute(string name)
        {
            if (name == null)
                throw new ArgumentNullException("name");

            Name = name;
        }
    }
}
