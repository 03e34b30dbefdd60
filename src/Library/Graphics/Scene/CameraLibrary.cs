/*
 * Builds and changes camera values for the graph. Some nodes create a camera from position and
 * angles, a target, a direction or raw matrices, while the modifier nodes copy an input camera's
 * Properties and then override one group of settings. All of them write into one camera field
 * owned by the instance and return that same object, apart from the null cases of Lerp, so a
 * returned camera changes when the same instance runs again. Lerp blends two cameras,
 * ReflectionPlane mirrors a view across a plane, and FitRectangle derives field of view, lens
 * shift and far plane from a screen rectangle and an object pose.
 */
using System;
using System.Runtime.InteropServices;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Maths;
using SeldaVik.Core.Attributes;
using SharpDX;

namespace SeldaVik.Library.Graphics.Scene
{
    [ServiceImporter]
    [ComVisible(false)]
    public class CameraLibrary
    {
        /// <summary>
        /// Shared output of every node here. Settings that a method does not assign keep whatever
        /// an earlier call on this instance left; for example, CameraFromPose touches neither
        /// FieldOfView nor Orthographic.
        /// </summary>
        Camera camera = new Camera();
            
        //global camera creation methods

        [Metadata(
            "flt.library.graphics.scene.camera.positionrotation",
            "Camera",
            "Join",
            SubCategory = "Pose",
            Author = "daldetro")]
        [Operator(false)]
        [Slicewise(false)]
        [ViewportDisplay]
        public Camera CameraFromPose
            (
                [ViewportTool(ViewportToolType.Translate), Default(new float[] { 0, 0, -10 })] Vector3 position,
                [Default(new float[] { 0, 0, 0 })] Vector3 orientation,
                [Default(new float[] { 0f, 5.0f, 6.0f, 30.0f })] Vector4 cocFactors,
                AngleType angleType = AngleType.Radian,
                float nearPlane = 0.01f,
                float farPlane = 1000f)
        {
            camera.Position = position;
            // Each component is wrapped with angleType so that it can be read back in degrees;
            // SetOrientation receives the Y angle first, then X, then Z.
            var rotX = new AngleSingle(orientation.X, angleType);
            var rotY = new AngleSingle(orientation.Y, angleType);
            var rotZ = new AngleSingle(orientation.Z, angleType);

            camera.SetOrientation(rotY.Degrees, rotX.Degrees, rotZ.Degrees);
            camera.NearPlane = nearPlane;
            camera.FarPlane = farPlane;
            camera.CocFactors = cocFactors;

            return camera;
        }

        [Metadata(
            "flt.library.graphics.scene.camera.positiontarget",
            "Camera",
            "Join",
            SubCategory = "LookAt",
            Author = "daldetro")]
        [Operator(false)]
        [Slicewise(false)]
        [ViewportDisplay]
        public Camera CameraPositionTarget
            (
                [ViewportTool(ViewportToolType.Translate), Default(new float[] { 0, 0, -10 })] Vector3 position,
                [Default(new float[] { 0, 0, 0 })] Vector3 target,
                [Default(new float[] { 0, 1, 0 })] Vector3 upVector,
                [Default(new float[] { 0f, 5.0f, 6.0f, 30.0f })] Vector4 cocFactors,
                float nearPlane = 0.01f,
                float farPlane = 1000f)
        {
            camera.Position = position;
            // Orientation comes from target and upVector here rather than from angles.
            camera.SetInterest(target, upVector);

            camera.NearPlane = nearPlane;
            camera.FarPlane = farPlane;
            camera.CocFactors = cocFactors;

            return camera;
        }

        [Metadata(
            "flt.library.graphics.scene.camera.positiondirection",
            "Camera",
            "Join",
            SubCategory = "LookDirection",
            Author = "daldetro")]
        [Operator(false)]
        [Slicewise(false)]
        [ViewportDisplay]
        public Camera CameraFromPositionDirection
            (
                [ViewportTool(ViewportToolType.Translate), Default(new float[] { 0, 0, -10 })] Vector3 position,
                [Default(new float[] { 0, 0, 1 })] Vector3 direction,
                [Default(new float[] { 0, 1, 0 })] Vector3 upVector,
                [Default(new float[] { 0f, 5.0f, 6.0f, 30.0f })] Vector4 cocFactors,
                float nearPlane = 0.01f,
                float farPlane = 1000f)
        {
            camera.Position = position;
            camera.SetDirection(direction, upVector);
            camera.NearPlane = nearPlane;
            camera.FarPlane = farPlane;
            camera.CocFactors = cocFactors;

            return camera;
        }

        [Metadata(
            "flt.library.graphics.scene.camera.setviewprojection",
            "Camera",
            "FromMatrix",
            SubCategory="",
            Author="daldetro")]
        [Operator(false)]
        [Slicewise(false)]
        [ViewportDisplay]
        public Camera CameraMatrices
        (
            Matrix view, 
            Matrix projection
        ,
            float near = 0.01f,
            float far = 200f)
        {
            // The near and far values travel with the projection matrix and default to 0.01 and
            // 200 here, rather than the 1000 far plane used by the pose nodes.
            camera.SetCustomProjection(projection, near, far);
            camera.SetCustomView(view);

            return camera;
        }

        [Metadata(
            "flt.library.graphics.scene.camera.positionrotationpersp",
            "CameraPerspective",
            "Join",
            SubCategory = "Pose",
            Author = "daldetro")]
        [Operator(false)]
        [Slicewise(false)]
        public Camera CameraFromPosePersp([ViewportTool(ViewportToolType.Translate), Default(new float[] { 0, 0, -10 })] Vector3 position,
                [Default(new float[] { 0, 0, 0 })] Vector3 orientation,
                [Default(new float[] { 0f, 5.0f, 6.0f, 30.0f })] Vector4 cocFactors,
                AngleType angleType = AngleType.Radian,
                float nearPlane = 0.01f,
                float farPlane = 1000f,
                float fieldOfView = 45f,
                bool autoAspect = true,
                float aspectRatio = 1f)
        {
            camera.Position = position;
            var rotX = new AngleSingle(orientation.X, angleType);
            var rotY = new AngleSingle(orientation.Y, angleType);
            var rotZ = new AngleSingle(orientation.Z, angleType);
            camera.SetOrientation(rotY.Degrees, rotX.Degrees, rotZ.Degrees);
            camera.NearPlane = nearPlane;
            camera.FarPlane = farPlane;
            camera.CocFactors = cocFactors;
            // Unlike CameraFromPose, this also sets the perspective settings and clears
            // Orthographic, so a shared camera left orthographic by Ortho becomes perspective
            // again.
            camera.FieldOfView = fieldOfView;
            camera.AspectRatio = aspectRatio;
            camera.AutoAspectRatio = autoAspect;
            camera.Orthographic = false;

            return camera;
        }

        [Metadata(
            "flt.library.graphics.scene.camera.withlensshift",
            "WithLensShift",
            "Camera",
            SubCategory = "",
            Author = "daldetro")]
        [Operator(false)]
        [Slicewise(false)]
        [ViewportDisplay]
        public Camera Perspective(Camera inputCamera, float x, float y)
        {
            // The input's Properties are copied first and the lens shift is assigned after, so the
            // new x and y take precedence over anything the copy set. A null inputCamera is not
            // replaced by a default here, unlike in ReflectionPlane.
            camera.Properties = inputCamera.Properties;
            camera.LensShift = new Vector2(x,y);

            return camera;
        }

        [Metadata(
            "flt.library.graphics.scene.camera.makerighthanded",
            "MakeRightHanded",
            "Camera",
            SubCategory = "",
            Author = "daldetro")]
        [Operator(false)]
        [Slicewise(false)]
        [ViewportDisplay]
        public Camera MakeRightHanded(Camera inputCamera)
        {
            camera.Properties = inputCamera.Properties;
            camera.Handedness = Handedness.Right;

            return camera;
        }

        [Metadata(
            "flt.library.graphics.scene.camera.withperspective",
            "WithPerspective",
            "Camera",
            SubCategory = "",
            Author = "daldetro")]
        [Operator(false)]
        [Slicewise(false)]
        [ViewportDisplay]
        public Camera Perspective(Camera inputCamera,
                                float fieldOfView = 45f,
                                bool autoAspect = true,
                                float aspectRatio = 1f,
                                float nearPlane = .1f,
                                float farPlane = 1000f)
        {
            camera.Properties = inputCamera.Properties;
            // Clearing Orthographic turns an orthographic input back into a perspective camera
            // that uses the values below.
            camera.AutoAspectRatio = autoAspect;
            camera.Orthographic = false;
            camera.FieldOfView = fieldOfView;
            camera.AspectRatio = aspectRatio;
            camera.NearPlane = nearPlane;
            camera.FarPlane = farPlane;

            return camera;
        }

        [Metadata(
            "flt.library.graphics.scene.camera.withcustomprojection",
            "WithCustomProjection",
            "Camera",
            SubCategory = "",
            Author = "daldetro")]
        [Operator(false)]
        [Slicewise(false)]
        [ViewportDisplay]
        public Camera CustomProjection(Camera inputCamera,
            Matrix projection)
        {
            camera.Properties = inputCamera.Properties;
            // The near and far values passed with the projection are fixed at 0.01 and 100,
            // whatever the input camera used.
            camera.SetCustomProjection(projection, .01f, 100f);

            return camera;
        }

        [Metadata(
            "flt.library.graphics.scene.camera.withortho",
            "WithOrtho",
            "Camera",
            SubCategory = "",
            Author = "daldetro")]
        [Operator(false)]
        [Slicewise(false)]
        [ViewportDisplay]
        public Camera Ortho(Camera inputCamera,
                            bool autoAspect = true,
                            float width = 1f, float height = 1f,
                            float nearPlane = .1f,
                             float farPlane = 1000f)
        {
            camera.Properties = inputCamera.Properties;
            // Switches to orthographic mode, with width and height going into OrthoWidth and
            // OrthoHeight.
            camera.Orthographic = true;
            camera.AutoAspectRatio = autoAspect;
            camera.OrthoWidth = width;
            camera.OrthoHeight = height;
            camera.NearPlane = nearPlane;
            camera.FarPlane = farPlane;

            return camera;
        }
        

        //coc
        [Metadata(
            "flt.library.graphics.scene.camera.coc",
            "CircleOfConfusion",
            "Camera",
            SubCategory = "Join",
            Author = "daldetro")]
        [Operator(false)]
        [Slicewise(false)]
        [ViewportDisplay]
        public Camera CocFactors(Camera inputCamera, [Default(new float[] { 0f, 5.0f, 6.0f, 30.0f })] Vector4 cocFactors)
        {
            camera.Properties = inputCamera.Properties;
            camera.CocFactors = cocFactors;

            return camera;

        }
        

        //interpolate
        [Metadata(
            "flt.library.graphics.scene.camera.lerp",
            "InterpolateCamera",
            "Camera",
            SubCategory = "",
            Author = "daldetro")]
        [Operator(false)]
        [Slicewise(false)]
        public Camera Lerp(Camera input1, Camera input2, float positionAmount, float rotationAmount)
        {
            // Null inputs are handled before blending. Both null gives a fresh Camera, and one
            // null returns the other input object itself, not the shared camera field.
            if (input1 == null && input2 == null)
                return new Camera();
            if (input1 == null)
                return input2;
            if (input2 == null)
                return input1;


            var pos1 = input1.Position;
            var pos2 = input2.Position;
                
            var q1 = input1.Properties.orientation;
            var q2 = input2.Properties.orientation;

            // SmoothStep clamps the amount to 0..1 and eases it as 3t² - 2t³, so 0.5 still lands
            // halfway but 0.25 moves only about 0.156 of the way. Orientation is blended
            // separately by spherical interpolation of the quaternions with rotationAmount.
            var lerp = Vector3.SmoothStep(pos1, pos2, positionAmount);

            var q = Quaternion.Slerp(q1, q2, rotationAmount);
            // All other settings come from input1, and the custom-view flag copied from it is
            // cleared so that the result is described by the blended position and orientation.
            var prop = input1.Properties;
            prop.position = lerp;
            prop.orientation = q;
            prop.useCustomView = false;

            camera.Properties = prop;

            return camera;
        }


        [Metadata(
            "flt.library.graphics.scene.camera.reflectionPlane",
            "ReflectionPlane",
            "Camera",
            SubCategory = "",
            Author = "daldetro")]
        [Operator(false)]
        [Slicewise(false)]
        public Camera ReflectionPlane(Camera input, Plane plane)
        {
            // A null input falls back to Camera.Default. The reflection is multiplied before the
            // input's view matrix, which with SharpDX's row-vector convention mirrors world points
            // across the plane before the original view is applied.
            input = input ?? Camera.Default;
            var matrix = plane.Reflection();

            camera.Properties = input.Properties;
            camera.SetCustomView(matrix * input.ViewMatrix);

            return camera;
        }


        [Metadata(
            "flt.library.graphics.scene.camera.fitrectangle",
            "FitRectangle",
            "Camera",
            SubCategory = "",
            Author = "daldetro")]
        [Operator(false)]
        [Slicewise(false)]
        public Camera FitRectangle(Vector3 cameraPosition, Vector2 screenSize, Vector3 objectPosition, Vector3 objectOrientation, float nearPlane = 0.01f, bool customFarPlane = false, float customFarPlaneValue = 100f)
        {
            // Aspect ratio is screen width over height, and a zero height yields an infinite or
            // NaN ratio by float division.
            camera.AspectRatio = screenSize.X / screenSize.Y;

            // objectOrientation is passed to SetOrientation as it is, Y first, with no angle-unit
            // conversion. The same vector also serves as the pose rotation below.
            camera.SetOrientation(objectOrientation.Y, objectOrientation.X, objectOrientation.Z);
            camera.Orthographic = false;
            camera.NearPlane = nearPlane;

            //the camera position is given universally
            camera.Position = cameraPosition;

            Pose poseCube = Pose.Default;
            poseCube.Position = objectPosition;
            poseCube.Rotation = objectOrientation;

            // Inverting the object's pose matrix gives the transform used below to take the plane
            // and the camera position into the object's frame.
            Matrix cubeInvViewMatrix = Matrix.Invert(poseCube.ToMatrix());

                // Plane with normal (0, 0, -1) and distance 0, that is z = 0, before it is
                // transformed.
                Plane planeCube = new Plane(0.0f, 0.0f, -1.0f, 0.0f);

                ////transform plane in cube space
                Plane planeInCubeSpace = Plane.Transform(planeCube, cubeInvViewMatrix);

                // The absolute distance from the camera position to the transformed plane drives
                // the field of view and, by default, the far plane.
                float distance = Math.Abs(Plane.DotCoordinate(planeInCubeSpace, cameraPosition));
                Vector3 cameraInCubeSpace = Vector3.TransformCoordinate(cameraPosition, cubeInvViewMatrix);
                float widthHalf = screenSize.X * .5f;
                float heightHalf = distance * .5f;

                // Since heightHalf is distance/2, fov is 2·atan(1/distance) and fullFovX reduces
                // to 2·atan(widthHalf/distance). For screen width 2 at distance 1 both are 90
                // degrees; for width 4 at distance 1, fullFovX is about 127 degrees.
                float fov = 2f*(float)Math.Atan((double)(1f/(2f*heightHalf)));   
                float fullFovX = 2f*(float)Math.Atan(Math.Tan((double)(fov/2f)) * widthHalf);


            // The result is converted to degrees and held between 1 and 179, so a wide rectangle
            // very close to the plane stops at 179.
            camera.FieldOfView = MathUtil.Clamp(fullFovX*ConstsF.RadiansToDegrees, 1f, 179f);

            // Lens shift is the camera's offset in the object frame divided by half the screen
            // size on each axis. A camera at x = 1 with screen width 4 shifts by 0.5.
            camera.LensShift = new Vector2(cameraInCubeSpace.X / (screenSize.X * 0.5f), cameraInCubeSpace.Y / (screenSize.Y * 0.5f));
            
            camera.FarPlane = customFarPlane ? customFarPlaneValue : distance;

            return camera;
        }

    }
}
