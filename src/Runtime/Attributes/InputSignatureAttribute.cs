/*
 * Records a list of types on any kind of target, once per target. Types exposes the params array
 * itself without copying it, and writing no types gives an empty list.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Attributes
{
    [ComVisible(false)]
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public sealed class InputSignatureAttribute : Attribute
    {
        private readonly IReadOnlyList<Type> types;
        public IReadOnlyList<Type> Types { get { return types; } }

        public InputSignatureAttribute(params Type[] types)
        {
            this.types = types;
        }
    }
}
