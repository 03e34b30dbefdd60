/*
 * An attribute that carries one string, set by its constructor and exposed as a read-only field.
 */
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Core.Attributes
{
    [ComVisible( false )]
    public sealed class NameAttribute : Attribute
    {
        public readonly string Name;

        public NameAttribute( string name )
        {
            Name = name;
        }
    }
}
