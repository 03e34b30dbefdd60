/*
 * An attribute that stores a single generator key string, taken from its constructor as given with
 * no checking.
 */
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Scripting
{
    [ComVisible(false)]
    public class GeneratorAttribute : Attribute
    {
        public readonly string GeneratorKey;

        public GeneratorAttribute(string generatorKey)
        {
            this.GeneratorKey = generatorKey;
        }
    }
}
