/*
 * An attribute holding one integer in a read-only field set at construction.
 */
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Core.Attributes
{
    [ComVisible( false )]
    public sealed class OrderAttribute : Attribute
    {
        public readonly int Order;

        public OrderAttribute( int order )
        {
            Order = order;
        }
    }
}
