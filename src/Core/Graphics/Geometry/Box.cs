/*
 * Describes a box primitive whose only parameter is its size, which BoxBuilder and BoxQuadBuilder
 * read.
 */
using System;
using SharpDX;
using SeldaVik.Core.Attributes;

namespace SeldaVik.Core.Graphics.Geometry
{
    public class Box : SizeOnlyPrimitive
    {
        public Box() { }

        public Box(Vector3 size) : base(size) { }

        [IgnoreAttribute]
        public override string PrimitiveType
        {
            get { return "Box"; }
        }
    }
}
