/*
 * Holds the parameters of an "IcoGrid" primitive: a 2D size, positive X and Y resolutions and a
 * plane axis. It matches Grid except that there is no panel type. Setters notify only on a real
 * change, and the resolution setters throw for values of zero or below. The constructor goes
 * through the setters for size and resolutions, which raises three notifications, and writes the
 * axis field directly. Equals compares all four parameters exactly.
 */
using SeldaVik.Core.Attributes;
using SharpDX;
using System;

namespace SeldaVik.Core.Graphics.Geometry
{
    public class IcoGrid : PrimitiveDescriptorBase, IEquatable<IcoGrid>
    {
        private Vector2 size;
        private int resX;
        private int resY;
        private PlaneAxis planeAxis;

        public IcoGrid()
        {
            this.Size = new Vector2(1, 1);
            this.ResolutionX = 2;
            this.ResolutionY = 2;
            this.planeAxis = PlaneAxis.XY;
        }

        public Vector2 Size
        {
            get { return size; }
            set
            {
                if (size != value)
                {
                    size = value;
                    RaisePropertyChanged();
                }
            }
        }

        [Name("Resolution X")]
        public int ResolutionX
        {
            get { return resX; }
            set
            {
                if (resX != value)
                {
                    // The check sits inside the change test, so an invalid value throws only when
                    // it differs from the current one, and the field keeps its old value.
                    if (value <= 0)
                        throw new ArgumentOutOfRangeException("ResolutionX", "must be greater than 0");

                    resX = value;
                    RaisePropertyChanged();
                }
            }
        }

        [Name("Resolution Y")]
        public int ResolutionY
        {
            get { return resY; }
            set
            {
                if (resY != value)
                {
                    if (value <= 0)
                        throw new ArgumentOutOfRangeException("ResolutionY", "must be greater than 0");

                    resY = value;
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
                if (planeAxis != value)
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
            get { return "IcoGrid"; }
        }
        #endregion

        #region IEquatable Members
        /// <summary>
        /// A null argument gives false. Size is compared component by component with exact float
        /// equality.
        /// </summary>
        public bool Equals(IcoGrid o)
        {
            if (o == null) return false;

            return (this.Size == o.Size) &&
                (this.ResolutionX == o.ResolutionX) &&
                (this.ResolutionY == o.ResolutionY) &&
                (this.planeAxis == o.planeAxis);
        }
        #endregion
    }
}
