/*
 * Moves a Camera through its Position and Orientation properties without changing where it looks.
 * It also fits a box into view by backing the camera away from the box's center along the current
 * view direction.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using SharpDX;
using SeldaVik.Core.Maths.Spatial;

namespace SeldaVik.Core.Graphics
{
    public static class CameraExtensionMethods
    {
        public static void MoveTowardsDirection(this Camera camera, float amount)
        {
            var towards = camera.Direction;
            towards = towards * amount;
            camera.Position = camera.Position + towards;
        }

        public static void Strafe(this Camera camera, float amount)
        {
            var sideways = Vector3.Zero;
            sideways.X += amount;
            // Local +X is turned into world space by the orientation, so strafing follows the
            // camera's yaw and roll.
            var rotated = Vector3.Transform(sideways, camera.Orientation);
            camera.Position = camera.Position + rotated;
        }

        public static void MoveUpwards(this Camera camera, float amount)
        {
            var upwards = Vector3.Zero;
            upwards.Y += amount;
            var rotated = Vector3.Transform(upwards, camera.Orientation);
            camera.Position = camera.Position + rotated;
        }

        public static void FitBoundingBox(this Camera camera, BoundingBox boundingBox)
        {
            Vector3 center = boundingBox.Center();
            // The radius is the largest center-to-corner distance. With radius 1 and a 90 degree
            // field of view, d = 2 * 1 / tan 45° = 2.
            var distance = boundingBox.GetCorners().Select(x => Vector3.Distance(x, boundingBox.Center())).Max();

            AngleSingle fov = new AngleSingle(camera.FieldOfView, AngleType.Degree);

            double d = (distance * 2 / System.Math.Tan(fov.Radians / 2));

            var distanceFromCenter = camera.Direction;

            var position = boundingBox.Center();
            position -= distanceFromCenter * ((float)d);

            camera.Position = position;
        }
    }
}
