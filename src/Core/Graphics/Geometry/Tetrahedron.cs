/*
 * A size-only primitive named "Tetrahedron", and instances are equal when their Size vectors are
 * exactly equal.
 */
using SeldaVik.Core.Attributes;
using SharpDX;

namespace SeldaVik.Core.Graphics.Geometry
{
    public class Tetrahedron : SizeOnlyPrimitive, System.IEquatable<Tetrahedron>
    {
        [IgnoreAttribute]
        public override string PrimitiveType
        {
            get { return "Tetrahedron"; }
        }

        public bool Equals(Tetrahedron other)
        {
            return Size == other.Size;
        }
    }
}
