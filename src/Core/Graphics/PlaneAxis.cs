using SharpDX;

namespace SeldaVik.Core.Graphics
{
    /// <summary>
    /// What axis the camera dolly plane is lying in for 2d movement
    /// </summary>
    public enum PlaneAxis
    {
        /// <summary>
        /// Indicates Orthographic camera is pointing along Z-axis.
        /// </summary>
        XY = 0,
        /// <summary>
        /// Indicates Orthographic camera is pointing along -Y-axis.
        /// </summary>
        XZ = 1,
        YZ = 2
    }

    public static class PlaneAxisExtensionMethods
    {
        /// <summary>
        /// Any value other than XY or XZ, including out-of-range values, takes the YZ branch; XZ
        /// maps (3,4) to (3,0,4).
        /// </summary>
        public static Vector3 RemapFromXY(this PlaneAxis planeAxis, float x, float y)
        {
            switch (planeAxis)
            {
                case PlaneAxis.XY:
                    return new Vector3(x, y, 0);
                case PlaneAxis.XZ:
                    return new Vector3(x, 0, y);
                default:
                    return new Vector3(0, x, y);
            }
        }

        /// <summary>
        /// Elevation goes on the axis not in the plane; XY maps (x,y,e) to (x,y,e).
        /// </summary>
        public static Vector3 RemapFromXY(this PlaneAxis planeAxis, float x, float y, float elevation)
        {
            switch (planeAxis)
            {
                case PlaneAxis.XY:
                    return new Vector3(x, y, elevation);
                case PlaneAxis.XZ:
                    return new Vector3(x, elevation, y);
                default:
                    return new Vector3(elevation, x, y);
            }
        }
    }
}
