/*
 * Holds the settings of a 2D Bezier patch for BezierPatch2dBuilder: a control grid, an output
 * resolution, and whether control points are absolute or offsets. Each setter raises a change
 * notification only when the new value differs. The defaults give a 2 by 2 control grid of four
 * zero points, tessellated 16 by 16; with Absolute false, these zero offsets leave the builder's
 * even grid as a flat unit square.
 */
using System;
using SharpDX;
using SeldaVik.Core.Attributes;

namespace SeldaVik.Core.Graphics.Geometry
{
    public class BezierPatch2d : PrimitiveDescriptorBase
    {
        private int controlResolutionX;
        private int controlResolutionY;
        private int resolutionX;
        private int resolutionY;
        /// <summary>
        /// Stored row by row, ControlResolutionX points per row; the builder treats missing entries
        /// as zero.
        /// </summary>
        private Vector2[] controlPoints;
        private bool absolute;

        public int ControlResolutionX
        {
            get { return controlResolutionX; }
            set { if (controlResolutionX != value) { controlResolutionX = value; RaisePropertyChanged(); } }
        }

        public int ControlResolutionY
        {
            get { return controlResolutionY; }
            set { if (controlResolutionY != value) { controlResolutionY = value; RaisePropertyChanged(); } }
        }

        public int ResolutionX
        {
            get { return resolutionX; }
            set { if (resolutionX != value) { resolutionX = value; RaisePropertyChanged(); } }
        }

        public int ResolutionY
        {
            get { return resolutionY; }
            set { if (resolutionY != value) { resolutionY = value; RaisePropertyChanged(); } }
        }

        public Vector2[] ControlPoints
        {
            get { return controlPoints; }
            // Compared by reference, so changing elements of the current array in place raises no
            // notification.
            set { if (controlPoints != value) { controlPoints = value; RaisePropertyChanged(); } }
        }

        public bool Absolute
        {
            get { return absolute; }
            set { if (absolute != value) { absolute = value; RaisePropertyChanged(); } }
        }

        public BezierPatch2d()
        {
            ControlResolutionX = 2;
            ControlResolutionY = 2;
            ResolutionX = 16;
            ResolutionY = 16;
            // Four points fill the default 2 by 2 control grid.
            ControlPoints = new Vector2[4];
        }

        /// <summary>
        /// Texture coordinates of the corners: first row start and end, then last row start and
        /// end.
        /// </summary>
        public readonly Vector2[] TextureCoordinates = { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1) };

        [IgnoreAttribute]
        public override string PrimitiveType
        {
            get { return "BezierPatch2d"; }
        }
    }
}
