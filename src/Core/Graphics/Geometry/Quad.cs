/*
 * Holds the 2D size and plane axis of a "Quad" primitive. The constructors chain to the Vector2
 * constructor, which writes the fields directly and always starts on the XY plane without raising
 * notifications. Equals compares size and axis exactly.
 */
using SeldaVik.Core.Attributes;
using SharpDX;
using System;

namespace SeldaVik.Core.Graphics.Geometry
{
    public class Quad : PrimitiveDescriptorBase, IEquatable<Quad>
    {
        private Vector2 size;
        private PlaneAxis planeAxis;

        /// <summary>
        /// new Vector2(1.0f) fills both components, giving a 1 by 1 quad.
        /// </summary>
        public Quad() : this (new Vector2(1.0f)) {}

        public Quad(Vector2 size)
        {
            this.size = size;
            planeAxis = PlaneAxis.XY;
        }

        /// <summary>
        /// A single float becomes a square size, so 3 becomes (3,3).
        /// </summary>
        public Quad (float size) : this (new Vector2 (size)) {}

        public Vector2 Size
        {
            get { return size; }
            set
            {
                if (size!=value)
                {
                    size = value;
                    RaisePropertyChanged();
                }
            }
        }

        [Name("Plane Axis")]
        public PlaneAxis PlaneAxis
        {
            get { return planeAxis; }
            set
            {
                if (planeAxis!=value)
                {
                    planeAxis = value;
                    RaisePropertyChanged();
                }
            }
        }

        #region IGeometry Members
        [IgnoreAttribute]
        public override string PrimitiveType
        {
            get { return "Quad"; }
        }
        #endregion

        #region IEquatable Members
        public bool Equals(Quad o)
        {
            if (o == null) return false;

            return (this.Size == o.Size) && 
                (this.planeAxis == o.planeAxis);
        }
        #endregion
    }
}
