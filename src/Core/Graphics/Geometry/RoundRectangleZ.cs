/*
 * Extends the rounded rectangle settings with a depth and a depth offset and reports its own
 * primitive name.
 */
using System;
using SharpDX;
using SeldaVik.Core.Attributes;

namespace SeldaVik.Core.Graphics.Geometry
{
    public class RoundRectangleZ : RoundRectangle
    {
        private float depth;
        private float depthOffset;

        public float Depth
        {
            get { return depth; }
            set { if (depth != value) { depth = value; RaisePropertyChanged(); } }
        }

        public float DepthOffset
        {
            get { return depthOffset; }
            set { if (depthOffset != value) { depthOffset = value; RaisePropertyChanged(); } }
        }

        /// <summary>
        /// The base constructor runs first and sets OuterRadius 1, CornerResolution 8 and
        /// EnableCenter true. Then Depth becomes 1, and DepthOffset stays 0.
        /// </summary>
        public RoundRectangleZ()
        {
            Depth = 1.0f;
        }

        /// <summary>
        /// Overrides the base name, so instances of this type report "RoundRectangleZ" rather than
        /// "RoundRectangle".
        /// </summary>
        [IgnoreAttribute]
        public override string PrimitiveType
        {
            get { return "RoundRectangleZ"; }
        }
    }
}
