/*
 * Wraps System.Math trigonometry as float library nodes. Sin, Cos, Tan and both LatLong nodes take
 * degrees and convert them with ConstsF.DegreesToRadians before calling Math. ATan2 converts its
 * result back to degrees, while ATan and the field-of-view node return radians. The two LatLong
 * nodes share one formula and differ only in whether latitude and longitude arrive as two floats
 * or as one Vector2.
 */
using System;
using System.Runtime.InteropServices;
using SharpDX;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime;
using SeldaVik.Core.Maths;
namespace SeldaVik.Library.Maths
{
    [FunctionLibrary("Trigonometry")]
    [ComVisible(false)]
    public static class Trigonometry
    {
        /// <summary>
        /// Input is in degrees, so Sin(30) is about 0.5. The double result is narrowed to float.
        /// </summary>
        [Metadata("flt.library.base.trigonometry.sin", "Sin", "Value", Author = "Seldavik", Help = "Gets sin of the current value")]
        [Slicewise(false)]
        [Operator(false)]
        [ClosedDelegate("flt.library.base.trigonometry.sin.closeddelegate")]
        public static float Sin(float input)
        { return (float)Math.Sin((input * ConstsF.DegreesToRadians)); }

        [Metadata("flt.library.base.trigonometry.cos", "Cos", "Value", Author = "Seldavik", Help = "Gets Cos of the current value")]
        [Slicewise(false)]
        [Operator(false)]
        [ClosedDelegate("flt.library.base.trigonometry.cos.closeddelegate")]
        public static float Cos(float input)
        { return (float)Math.Cos((input * ConstsF.DegreesToRadians)); }

        /// <summary>
        /// As input approaches 90 or 270 degrees, the result grows very large in magnitude.
        /// </summary>
        [Metadata("flt.library.base.trigonometry.tan", "Tan", "Value", Author = "Seldavik", Help = "Gets Tangent of the current value")]
        [Slicewise(false)]
        [Operator(false)]
        [ClosedDelegate("flt.library.base.trigonometry.tan.closeddelegate")]
        public static float Tan(float input)
        { return (float)Math.Tan((input * ConstsF.DegreesToRadians)); }

        /// <summary>
        /// Unlike the other nodes here, the result stays in radians with no conversion: ATan(1) is
        /// about 0.785.
        /// </summary>
        [Metadata("flt.library.base.trigonometry.atan", "ATan", "Value", Author = "Seldavik", Help = "Gets Tangent of the current value")]
        [Slicewise(false)]
        [Operator(false)]
        public static float ATan(float input)
        { return (float)Math.Atan(input); }

        /// <summary>
        /// Arguments arrive as (x, y) but are forwarded to Math.Atan2 as (y, x), then converted to
        /// degrees. ATan2(1, 1) is 45 and ATan2(-1, 0) is 180, so results span -180 to 180.
        /// </summary>
        [Metadata("flt.library.base.trigonometry.atan2", "Atan2", "Value", Author = "Seldavik", Help = "Gets Tangent of the current value")]
        [Slicewise(false)]
        [Operator(false)]
        [ClosedDelegate("flt.library.base.trigonometry.atan2.closeddelegate")]
        public static float ATan2(float x, float y)
        { return (float)Math.Atan2(y, x) * ConstsF.RadiansToDegrees; }

        [Metadata("flt.library.base.trigonometry.latlong", "LatLong", "3d", Author = "Seldavik")]
        [Slicewise(false)]
        [Operator(false)]
        public static Vector3 latlong(float latitude, float longitude)
        {
            // Builds a unit vector with Y up: the sine of the latitude sets the height, and the
            // longitude turns the horizontal part within the XZ plane. Latitude 0 and longitude 0
            // give (1, 0, 0), longitude 90 gives about (0, 0, 1), and latitude 90 gives about (0,
            // 1, 0).
            var theta = latitude * ConstsF.DegreesToRadians;
            var phi = longitude * ConstsF.DegreesToRadians;
            var costheta = (float)Math.Cos(theta);
            var cosphi = (float)Math.Cos(phi);

            var sinTheta = (float)Math.Sin(theta);
            var sinPhi = (float)Math.Sin(phi);

            return new Vector3(costheta * cosphi, sinTheta, (costheta * sinPhi));
        }

        [Metadata("flt.library.base.trigonometry.latlongvector", "LatLong", "3d", SubCategory = "Vector", Author = "Seldavik")]
        [Slicewise(false)]
        [Operator(false)]
        public static Vector3 latlongVec(Vector2 latLong)
        {
            // Same formula as latlong, with X read as latitude and Y as longitude.
            var theta = latLong.X * ConstsF.DegreesToRadians;
            var phi = latLong.Y * ConstsF.DegreesToRadians;

            var costheta = (float)Math.Cos(theta);
            var cosphi = (float)Math.Cos(phi);

            var sinTheta = (float)Math.Sin(theta);
            var sinPhi = (float)Math.Sin(phi);

            return new Vector3(costheta * cosphi, sinTheta, (costheta * sinPhi));
        }

        [Metadata("flt.library.base.trigonometry.computefov", "GetFieldOfView", "3d", SubCategory = "Vector", Author = "Seldavik")]
        [Slicewise(false)]
        [Operator(false)]
        public static float Getfov(float distanceToCamera, float renderWidth, float renderHeight)
        {
            // The vertical angle comes from half the render height seen at distanceToCamera.
            // Widening it by the aspect ratio reduces to 2 * atan(renderWidth / (2 *
            // distanceToCamera)). With distance 1, width 2 and height 2, the result is 2 *
            // atan(1), about 1.571 radians.
            var vfov = 2 * Math.Atan(renderHeight / (2 * distanceToCamera)); //find tha vfov (in radians)
            var aspectratio = renderWidth / renderHeight;
            var hfov = 2 * Math.Atan(Math.Tan(vfov / 2) * aspectratio); //calculate the hfov (in radians)
            return (float)hfov;
        }
    }
}
