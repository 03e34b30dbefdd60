/*
 * A size-only primitive named "Icosahedron", and instances are equal when their Size vectors are
 * exactly equal.
 */
using SeldaVik.Core.Attributes;
using SharpDX;

namespace SeldaVik.Core.Graphics.Geometry
{
    public class Icosahedron : SizeOnlyPrimitive, System.IEquatable<Icosahedron>
    {
        [IgnoreAttribute]
        public override string PrimitiveType
        {
            get { return "Icosahedron"; }
        }

        public bool Equals(Icosahedron other)
        {
            return Size == other.Size;
        }
    }
}
