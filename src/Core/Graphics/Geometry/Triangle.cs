/*
 * Holds three corner points of a "Triangle" primitive. Each point setter notifies only when the
 * vector changes. The constructor writes the fields directly, giving corners (-0.5,0,0), (0.5,0,0)
 * and (0,0.5,0) without notifications. Unlike the other primitives, it implements no IEquatable,
 * and its PrimitiveType carries no IgnoreAttribute.
 */
using SeldaVik.Core.Attributes;
using SharpDX;

namespace SeldaVik.Core.Graphics.Geometry
{
    public class Triangle : PrimitiveDescriptorBase
    {
        private Vector3 p1;
        private Vector3 p2;
        private Vector3 p3;

        public Vector3 P1
        {
            get { return p1; }
            set
            {
                // Componentwise Vector3 comparison, so moving the point along any axis raises the
                // notification.
                if (p1!=value)
                {
                    p1 = value;
                    RaisePropertyChanged();
                }
            }
        }

        public Vector3 P2
        {
            get { return p2; }
            set
            {
                if (p2!=value)
                {
                    p2 = value;
                    RaisePropertyChanged();
                }
            }
        }

         public Vector3 P3
        {
            get { return p3; }
            set
            {
                if (p3!=value)
                {
                    p3 = value;
                    RaisePropertyChanged();
                }
            }
        }

        #region IGeometry Members
        /// <summary>
        /// The defaults lie in the z = 0 plane: a base 1 wide on the x axis and an apex at height
        /// 0.5.
        /// </summary>
        public Triangle()
        {
            this.p1 = new Vector3(-0.5f, 0, 0);
            this.p2 = new Vector3(0.5f, 0, 0);
            this.p3 = new Vector3(0, 0.5f, 0);
        }

        public override string PrimitiveType
        {
            get { return "Triangle"; }
        }
        #endregion
    }
}
