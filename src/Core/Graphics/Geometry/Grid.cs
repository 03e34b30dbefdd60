/*
 * Holds the parameters of a "Grid" primitive: a 2D size, positive X and Y resolutions, the plane
 * axis it lies on, and a panel layout. Each setter raises a property-changed notification only
 * when the value actually changes. The two resolution setters reject values of zero or below.
 * Equals compares all five parameters exactly, with Vector2 equality compared component by
 * component. The constructor sets size and resolutions through their setters, so those three
 * notify, but it writes the axis and panel fields directly without notifying.
 */
using SeldaVik.Core.Attributes;
using SharpDX;
using System;

namespace SeldaVik.Core.Graphics.Geometry
{
    public class Grid : PrimitiveDescriptorBase, IEquatable<Grid>
    {
        /// <summary>
        /// The layout choices exposed through the Panel property. Default is the enum's zero value,
        /// matching an unset field.
        /// </summary>
        public enum PanelType
        {
            Default,
            OddEven
        }

        private Vector2 size;
        private int resX;
        private int resY;
        private PlaneAxis planeAxis;
        private PanelType panelType;

        public Grid()
        {
            // The field starts at (0,0), so this assignment differs from it and raises a
            // notification.
            this.Size = new Vector2(1, 1);
            // Runs through the validated setter, so the default of 2 also passes the
            // greater-than-zero check.
            this.ResolutionX = 2;
            this.ResolutionY = 2;
            // Written to the field directly, so no notification is raised.
            this.planeAxis = PlaneAxis.XY;
            this.panelType = PanelType.Default;
        }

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

        [Name("Resolution X")]
        public int ResolutionX
        {
            get { return resX; }
            set
            {
                if (resX!=value)
                {
                    // Checked only when the value differs. A zero or negative value throws and the
                    // previous resolution is kept.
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
                if (resY!=value)
                {
                    // Same rule as for ResolutionX: a value of zero or less throws and leaves resY
                    // unchanged.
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
                if (planeAxis!=value)
                {
                    planeAxis = value;
                    RaisePropertyChanged();
                }
            }
        }

        [Name("Panel Type")]
        public PanelType Panel
        {
            get { return panelType; }
            set
            {
                if(panelType!=value)
                {
                    panelType = value;
                    RaisePropertyChanged();
                }
            }
        }

        #region IGeometry Members
        [IgnoreAttribute]
        public override string PrimitiveType
        {
            get { return "Grid"; }
        }
        #endregion

        #region IEquatable Members
        /// <summary>
        /// A null argument gives false. Every parameter must match exactly for the grids to count
        /// as equal.
        /// </summary>
        public bool Equals(Grid o)
        {
            if (o == null) return false;

            return (this.Size == o.Size) &&
                (this.ResolutionX == o.ResolutionX) &&
                (this.ResolutionY == o.ResolutionY) &&
                (this.panelType == o.panelType) &&
                (this.planeAxis == o.planeAxis);
        }
        #endregion
    }
}
