using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Core.Attributes
{
    [ComVisible( false )]
    [AttributeUsage( AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false )]
    public sealed class DefaultAttribute : Attribute
    {
        /// <summary>
        /// The default value; several components are held as a float array, from which vector types are built.
        /// </summary>
        public readonly object DefaultValue;

        public DefaultAttribute( object defaultValue )
        {
            DefaultValue = defaultValue;
        }

        public DefaultAttribute( float x, float y )
        {
            DefaultValue = new[] { x, y };
        }

        public DefaultAttribute( float x, float y, float z )
        {
            DefaultValue = new[] { x, y, z };
        }

        public DefaultAttribute( float x, float y, float z, float w )
        {
            DefaultValue = new[] { x, y, z, w };
        }
    }
}
