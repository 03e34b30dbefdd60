/*
 * Base class for primitives described only by a 3D size vector. The constructors chain from no
 * arguments to 1.0f to (1,1,1), writing the field without notifying. Hashing uses Size alone, so
 * subclasses whose Equals also compares extra fields still give equal objects equal hashes.
 */
using SeldaVik.Core.Attributes;
using SharpDX;

namespace SeldaVik.Core.Graphics.Geometry
{
    public abstract class SizeOnlyPrimitive : PrimitiveDescriptorBase
    {
        private Vector3 size;

        public Vector3 Size
        {
            get { return size; }
            set
            {
                // Vector3 inequality is componentwise, so a change in any one axis raises the
                // notification.
                if (size != value)
                {
                    size = value;
                    RaisePropertyChanged();
                }
            }
        }

        #region IGeometry Members
        public SizeOnlyPrimitive(Vector3 size)
        {
            this.size = size;
        }

        public SizeOnlyPrimitive(float size) : this(new Vector3(size, size, size))
        {
        }

        public SizeOnlyPrimitive() : this(1.0f)
        {}

        public override int GetHashCode()
        {
            return size.GetHashCode();
        }
    }
    #endregion
}
