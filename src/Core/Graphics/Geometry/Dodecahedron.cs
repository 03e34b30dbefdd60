/*
 * A size-only primitive named "Dodecahedron", and two instances are equal when their Size vectors
 * match exactly component by component.
 */
using SeldaVik.Core.Attributes;
using SharpDX;

namespace SeldaVik.Core.Graphics.Geometry
{
    public class Dodecahedron : SizeOnlyPrimitive, System.IEquatable<Dodecahedron>
    {
        [IgnoreAttribute]
        public override string PrimitiveType
        {
            get { return "Dodecahedron"; }
        }

        public bool Equals(Dodecahedron other)
        {
            return Size == other.Size;
        }
    }
}
