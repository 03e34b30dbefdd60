/*
 * Options a line source declares: permission for colour, extrusion and radius, and its output
 * topology.
 */
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using System.Resources;

namespace SeldaVik.Graphics.Direct3D11 {
    public struct LineSegmentSourceOptions {
        public bool EnableColor;
        public bool AllowExtrusion;
        public bool AllowRadius;

        public LineSegmentSourceOutputTopology OutputTopology;
    }

    /// <summary>
    /// PointFromTo is value 0, so default options use it.
    /// </summary>
    public enum LineSegmentSourceOutputTopology {
        PointFromTo, Line
    }
}
