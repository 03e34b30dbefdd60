/*
 * Splits a Camera into separate values, such as its pose, matrices and frustum, that other
 * operators can take as plain inputs. Every operator is static and holds no state. Each checks its
 * camera for null before reading any member, and otherwise copies the camera's values out through
 * out parameters. These operators only read the camera, so they can be used together on one camera
 * in any order.
 */
using System.Runtime.InteropServices;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Maths;
using SeldaVik.Core.Attributes;
using SeldaVik.Core;
using SharpDX;

namespace SeldaVik.Library.Graphics.Scene
{
    /// <summary>
    /// Each getter returns fixed neutral values for a null camera instead of failing.
    /// </summary>
    [FunctionLibrary("Camera Data")]
    [ComVisible(false)]
    public static class CameraUtils
    {
        [Metadata(
            "flt.library.graphics.scene.camera.getposition",
            "GetPosition",
            "Camera",
            SubCategory = "",
            Author = "daldetro")]
        [Operator(false)]
        [Slicewise(false)]
        public static void Position(Camera input, out Vector3 position)
        {
            if (input == null)
            {
                // Zero is the origin, not the default position (0, 0, -10) of the Join operators.
                position = Vector3.Zero;
                return;
            }

            // This is the same value that FitRectangle and the Join operators assign through
            // Camera.Position.
            position = input.Position;
        }

        [Metadata(
            "flt.library.graphics.scene.camera.getdirection",
            "GetDirection",
            "Camera",
            SubCategory = "",
            Author = "daldetro")]
        [Operator(false)]
        [Slicewise(false)]
        public static void Direction(Camera input, out Vector3 direction)
        {
            if (input == null)
            {
                // UnitZ matches the default direction of CameraFromPositionDirection.
                direction = Vector3.UnitZ;
                return;
            }

            // Unlike Interest, this output is a direction only and carries no position.
            direction = input.Direction;
        }

        [Metadata(
            "flt.library.graphics.scene.camera.getorientation",
            "GetOrientation",
            "Camera",
            SubCategory = "",
            Author = "daldetro")]
        [Operator(false)]
        [Slicewise(false)]
        public static void Orientation(Camera input, out Quaternion orientation)
        {
            if (input == null)
            {
                // Identity means no rotation, which matches the zero vector the Vector variant
                // returns for a null camera.
                orientation = Quaternion.Identity;
                return;
            }

            orientation = input.Orientation;
        }

        [Metadata(
            "flt.library.graphics.scene.camera.getorientationvector",
            "GetOrientation",
            "Camera",
            SubCategory = "Vector",
            Author = "daldetro")]
        [Operator(false)]
        [Slicewise(false)]
        public static void OrientationVector(Camera input, out Vector3 orientation)
        {
            if (input == null)
            {
                orientation = Vector3.Zero;
                return;
            }

            // Rotation gives the orientation as a Vector3, while the operator above returns
            // Orientation as a quaternion.
            orientation = input.Rotation;
        }

        /// <summary>
        /// interestDistance scales the direction, so 0 returns the camera position itself and a
        /// negative value gives a point behind the camera.
        /// </summary>
        [Metadata(
            "flt.library.graphics.scene.camera.getinterest",
            "GetInterest",
            "Camera",
            SubCategory = "",
            Author = "daldetro")]
        [Operator(false)]
        [Slicewise(false)]
        public static void Interest(Camera input, [Default(1f)] float interestDistance, out Vector3 direction)
        {
            if (input == null)
            {
                // With no camera there is no position to offset from, so the origin is returned.
                direction = Vector3.Zero;
                return;
            }
            // The output is a point, not a direction. Position (0, 0, -10), direction (0, 0, 1)
            // and distance 1 give (0, 0, -9).
            var dir = input.Position + input.Direction * interestDistance;

            direction = dir;
        }


        [Metadata(
            "flt.library.graphics.scene.camera.viewprojection",
            "GetViewProjection",
            "Camera",
            SubCategory = "Split",
            Author = "daldetro")]
        [Operator(false)]
        [Slicewise(false)]
        public static void ViewProjection(Camera input, out Matrix view, out Matrix projection, out Matrix viewProjection)
        {
            // All three matrices fall back to identity, so viewProjection still equals view times
            // projection.
            if (input == null)
            {
                view = Matrix.Identity;
                projection = Matrix.Identity;
                viewProjection = Matrix.Identity;
                return;
            }

            // view and projection are read once and reused for the product, so all three outputs
            // come from the same camera state.
            view = input.ViewMatrix;
            projection = input.ProjectionMatrix;
            // In SharpDX row-vector order, the view is applied first and then the projection.
            viewProjection = view * projection;
        }

        [Metadata(
            "flt.library.graphics.scene.camera.frustum",
            "GetBoundingFrustum",
            "Camera",
            SubCategory = "Split",
            Author = "daldetro")]
        [Operator(false)]
        [Slicewise(false)]
        public static void BoundingFrustum(Camera input,  out BoundingFrustum frustum)
        {
            if (input == null)
            {
                // An identity matrix gives the frustum of clip space itself.
                frustum = new BoundingFrustum(Matrix.Identity);
                return;
            }

            // The frustum is taken from the camera and is not rebuilt here from the viewProjection
            // product above.
            frustum = input.Frustum;
        }

        [Metadata(
            "flt.library.graphics.scene.camera.getproperties",
            "GetCameraProperties",
            "Camera",
            SubCategory = "",
            Author = "daldetro")]
        [Operator(false)]
        [Slicewise(false)]
        public static void Properties(Camera input, out Vector3 position, out Vector3 direction, out float fieldOfView, out float nearPlane, out float farPlane, out bool orthographic)
        {
            if (input == null)
            {
                direction = Vector3.Zero;
                position = Vector3.Zero;
                fieldOfView = 0f;
                nearPlane = 0f;
                farPlane = 0f;
                // A null camera reports orthographic, with zero field of view and zero planes.
                orthographic = true;

                return;
            }

            // Each value is read from the camera separately, so position and direction match what
            // Position and Direction return for the same camera.
            position = input.Position;
            direction = input.Direction;
            fieldOfView = input.FieldOfView;
            nearPlane = input.NearPlane;
            farPlane = input.FarPlane;
            // This reports the mode only. fieldOfView is still read in orthographic mode, where
            // Ortho sizes the view through its width and height inputs instead.
            orthographic = input.Orthographic;
        }
    }
}
