/*
 * A size-only primitive named "Octahedron", and two instances are equal exactly when their Size
 * vectors match.
 */
using SeldaVik.Core.Attributes;
using SharpDX;

namespace SeldaVik.Core.Graphics.Geometry
{
    public class Octahedron : SizeOnlyPrimitive, System.IEquatable<Octahedron>
    {
        [IgnoreAttribute]
        public override string PrimitiveType
        {
            get { return "Octahedron"; }
        }

        public bool Equals(Octahedron other)
        {
            return Size == other.Size;
        }
    }
}
