/*
 * Holds a camera's state in one mutable CameraProperties struct and derives from it the view,
 * projection, inverse and frustum matrices a renderer needs. Orientation is a quaternion that can
 * be set from degrees, from a look-at target or from a direction. A custom view or projection
 * matrix, once set, takes priority over the computed one. SetConstantBuffer gathers position,
 * planes, all matrices and their inverses into one buffer, transposing them by default.
 * SetInterest and SetDirection read the current position, so set Position before calling them.
 */
using System;
using SharpDX;
using Color = SharpDX.Color;

namespace SeldaVik.Core.Graphics
{
    public class Camera
    {
        /// <summary>
        /// One instance is shared by every caller of Default; since Camera is mutable, a change
        /// made through it is seen by all of them.
        /// </summary>
        static readonly Camera defaultCamera = new Camera();
        public static Camera Default { get { return defaultCamera;} }
        /// <summary>
        /// Never null: the default constructor uses an empty string, and the other constructor and
        /// the Name setter reject null.
        /// </summary>
        string name;
        /// <summary>
        /// All camera state lives in this struct; every property below reads or writes its fields
        /// in place.
        /// </summary>
        CameraProperties properties;

        /// <summary>
        /// Value type: a copy taken through Camera.Properties is independent, so edit the copy and
        /// assign it back to change the camera.
        /// </summary>
        public struct CameraProperties
        {
            public Vector3 position;

            /// <summary>
            /// Rotation from camera space to world space; Direction turns +Z by it, and ViewMatrix
            /// uses its inverse.
            /// </summary>
            public Quaternion orientation;

            /// <summary>
            /// Chooses between the OrthoLH/RH and PerspectiveFovLH/RH builders in ProjectionMatrix.
            /// </summary>
            public bool isOrthographic;

            /// <summary>
            /// When true, ProjectionMatrix passes farPlane as the near argument and nearPlane as
            /// the far argument, swapping the depth range the matrix maps to.
            /// </summary>
            public bool reverseDepth;

            /// <summary>
            /// Stored in degrees and converted to radians only when the projection is built.
            /// </summary>
            public float fieldOfView;

            /// <summary>
            /// Width divided by height; it also divides orthoHeight in the orthographic projection.
            /// </summary>
            public float aspectRatio;

            /// <summary>
            /// View-volume size in world units for the orthographic projection; ProjectionMatrix
            /// shows how orthoHeight is scaled.
            /// </summary>
            public float orthoWidth;
            public float orthoHeight;

            /// <summary>
            /// Written into M31 and M32 of the projection, which offsets x and y in proportion to
            /// view-space depth.
            /// </summary>
            public Vector2 lensShift;

            /// <summary>
            /// Copied unchanged into the constant buffer, whatever reverseDepth is.
            /// </summary>
            public float nearPlane;
            public float farPlane;

            public bool autoAspect;   // should the camera's aspect ratio be updated by the render manager?

            /// <summary>
            /// When set, ViewMatrix returns customView and Direction derives from it; position and
            /// orientation no longer feed the view.
            /// </summary>
            public bool useCustomView;
            public Matrix customView;

            /// <summary>
            /// When set, ProjectionMatrix returns customProjection untouched and ignores all lens,
            /// plane and handedness fields.
            /// </summary>
            public bool useCustomProjection;
            public Matrix customProjection;

            /// <summary>
            /// Circle-of-confusion parameters passed straight into the constant buffer.
            /// </summary>
            public Vector4 cocFactors;

            /// <summary>
            /// Selects the LH or RH projection builders; SetInterest uses the left-handed look-at
            /// regardless of this value.
            /// </summary>
            public Handedness Handedness;

            /// <summary>
            /// Set only by SetCustomRenderSize in this class; nothing here reads it.
            /// </summary>
            public bool UseCustomRenderSize;
            public Size2 CustomRenderSize;


            /// <summary>
            /// Returns a fresh value on each read: an orthographic 2 by 2 view with near 0 and far
            /// 1, identity orientation at the origin, left-handed, with auto aspect on and no
            /// custom matrices.
            /// </summary>
            public static CameraProperties Default
            {
                get
                {
                    return new CameraProperties
                    {
                        position = new Vector3(0, 0, 0),
                        orientation = Quaternion.Identity,
                        isOrthographic = true,
                        reverseDepth = false,
                        fieldOfView = 45f,
                        aspectRatio = 1,
                        orthoWidth = 2f,
                        orthoHeight = 2f,
                        lensShift = Vector2.Zero,
                        nearPlane = 0,
                        farPlane = 1,
                        autoAspect = true,
                        useCustomView = false,
                        customProjection = Matrix.Identity,
                        useCustomProjection = false,
                        customView = Matrix.Identity,
                        cocFactors = new Vector4(0, 5, 6, 30),
                        Handedness = Handedness.Left,
                        UseCustomRenderSize = false
                    };
                }
            }
        }


        // Constructor
        public Camera()
        {
            // Starts from the default properties and an empty name.
            properties = CameraProperties.Default;
            name = "";
        }
        public Camera(CameraProperties properties, string name)
        {
			// The name must not be null; the properties struct is stored as given, without the
			// range checks that the individual setters apply.
			if (name == null) throw new ArgumentNullException("name");

            this.properties = properties;
            this.name = name;
        }
        // Name property stuff


        public string Name
        {
            get { return name; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("name");

                if (name != value)
                    name = value;
            }
        }

        /// <summary>
        /// The getter returns a copy. Assigning replaces the whole state at once, including the
        /// custom-view and custom-projection flags; among the members shown, this is the only way
        /// to clear those flags.
        /// </summary>
        public CameraProperties Properties
        {
            get { return properties; }
            set { properties = value; }
        }
        public bool AutoAspectRatio
        {
            get { return properties.autoAspect; }
            set { properties.autoAspect = value; }
        }

        public Handedness Handedness
        {
            get { return properties.Handedness; }
            set { properties.Handedness = value; }
        }

        public Vector3 Position
        {
            get { return properties.position; }
            set { properties.position = value; }
        }

        public Quaternion Orientation
        {
            get { return properties.orientation; }
            set { properties.orientation = value; }
        }


        /// <summary>
        /// Read-only: converts the orientation to Euler angles and scales them from radians to
        /// degrees; set angles through SetOrientation.
        /// </summary>
        public Vector3 Rotation
        {
            get
            {
                return Maths.MathUtils.ToEuler(properties.orientation) * Maths.ConstsF.RadiansToDegrees;
            }
        }


        public Vector2 LensShift
        {
            get { return properties.lensShift; }
            set { properties.lensShift = value; }
        }

        /// <summary>
        /// Turns the custom-size flag on; apart from assigning Properties, nothing here turns it
        /// off.
        /// </summary>
        public void SetCustomRenderSize (Size2 size)
        {
            properties.UseCustomRenderSize = true;
            properties.CustomRenderSize = size;
        }

        /// <summary>
        /// Sets the orientation
        /// </summary>
        /// <param name="yaw">Angle around Y axis in degrees</param>
        /// <param name="pitch">Angle around X axis in degrees</param>
        /// <param name="roll">Angle around Z axis  in degrees</param>
        public void SetOrientation(float yaw, float pitch, float roll)
        {
            // Builds the quaternion straight into the stored orientation, converting each angle
            // from degrees; for example, yaw 90 becomes about 1.5708 radians.
            Quaternion.RotationYawPitchRoll(
                yaw * Maths.ConstsF.DegreesToRadians,
                pitch * Maths.ConstsF.DegreesToRadians, 
                roll * Maths.ConstsF.DegreesToRadians, 
                out properties.orientation);
        }

        /// <summary>
        /// Sets the orientation
        /// </summary>
        /// <param name="angles">Angles in degrees</param>
        public void SetOrientation(Vector3 angles)
        {
            // Maps the vector's components as X to pitch, Y to yaw and Z to roll, then builds the
            // quaternion as the three-argument overload does.
            Quaternion.RotationYawPitchRoll(
                angles.Y * Maths.ConstsF.DegreesToRadians, 
                angles.X * Maths.ConstsF.DegreesToRadians, 
                angles.Z * Maths.ConstsF.DegreesToRadians, 
                out properties.orientation);
        }

        /// <summary>
        /// Sets the rotation based on an interest point(target) and up vector
        /// </summary>
        public void SetInterest(Vector3 target, Vector3 upVector)
        {
            // Uses the current position as the eye, so set Position first.
            Quaternion.LookAtLH(ref properties.position, ref target, ref upVector, out properties.orientation);
            // LookAtLH gives the view's rotation; the camera's orientation is its inverse.
            properties.orientation.Invert();
        }

        public void SetCustomView(Matrix view)
        {
            // The flag must be set before InverseViewMatrix is read below, because only then does
            // ViewMatrix return the new custom matrix instead of the old computed one.
            properties.useCustomView = true;
            properties.customView = view;
            // Position and orientation are recovered from the inverse view, so Position,
            // Orientation and the extension movers still report the camera's pose; the scale and
            // the duplicate translation from Decompose are discarded.
            properties.position = InverseViewMatrix.TranslationVector;

            Vector3 scale;
            Vector3 translation;
            InverseViewMatrix.Decompose(out scale, out properties.orientation, out translation);
        }

        public void SetCustomProjection(Matrix projection, float near, float far)
        {
            // Near and far are stored so that SetConstantBuffer reports the planes this matrix was
            // built with.
            properties.useCustomProjection = true;
            properties.customProjection = projection;
            properties.nearPlane = near;
            properties.farPlane = far;
        }

        public bool Orthographic
        {
            get { return properties.isOrthographic; }
            set { properties.isOrthographic = value; }
        }

        public Vector3 Direction
        {
            get
            {
                // With a custom view, the direction is +Z turned by the inverse of that view.
                if (properties.useCustomView)
                    return Vector3.Normalize(Vector3.TransformNormal(Vector3.UnitZ, InverseViewMatrix));

                // Without a custom view, the camera looks along its local +Z, turned into world
                // space by the orientation.
                return Vector3.Normalize(Vector3.Transform(Vector3.UnitZ, properties.orientation));
            }
        }

        /// <summary>
        /// Sets the camera Orientation to point in a direction with an up axis, already takes position into account
        /// </summary>
        public void SetDirection(Vector3 direction, Vector3 upVector)
        {
            // Turns the direction into a point one direction-length ahead of the current position,
            // which SetInterest then looks at.
            Vector3 Interest = properties.position + direction;
            SetInterest(Interest, upVector);
        }

        public float FieldOfView
        {
            get { return properties.fieldOfView; }
            set
            {
                // Zero and negative values throw; the size and plane setters below follow the same
                // rule.
                if (value <= 0.0f)
                    throw new ArgumentOutOfRangeException("fieldOfView", "Must be greater than 0");

                properties.fieldOfView = value;
            }
        }
        public float OrthoWidth
        {
            get { return properties.orthoWidth; }
            set
            {
                if (value <= 0.0f)
                    throw new ArgumentOutOfRangeException("orthoWidth", "Must be greater than 0");

                properties.orthoWidth = value;
            }
        }
        public float AspectRatio
        {
            get { return properties.aspectRatio; }
            set
            {
                if (value <= 0.0f)
                    throw new ArgumentOutOfRangeException("aspectRatio", "Must be greater than 0");

                properties.aspectRatio = value;
            }
        }
        public float OrthoHeight
        {
            get { return properties.orthoHeight; }
            set
            {
                if (value <= 0.0f)
                    throw new ArgumentOutOfRangeException("orthoHeight", "Must be greater than 0");

                properties.orthoHeight = value;
            }
        }
        public float NearPlane
        {
            get { return properties.nearPlane; }
            set
            {
                if (value <= 0.0f)
                    throw new ArgumentOutOfRangeException("nearPlane", "Must be greater than 0");

                properties.nearPlane = value;
            }
        }
        public float FarPlane
        {
            get { return properties.farPlane; }
            set
            {
                if (value <= 0.0f)
                    throw new ArgumentOutOfRangeException("farPlane", "Must be greater than 0");

                properties.farPlane = value;
            }
        }
        public bool ReverseDepth
        {
            get { return properties.reverseDepth; }
            set { properties.reverseDepth = value; }
        }

        public Matrix ProjectionMatrix
        {
            get
            {
                if(properties.useCustomProjection)
                    return properties.customProjection;

                // With reverseDepth the planes are swapped before the builder sees them. For
                // example, near 0.1 and far 100 become zNear 100 and zFar 0.1, so the near plane
                // maps to depth 1 and the far plane to depth 0.
                float zNear = properties.reverseDepth ? properties.farPlane : properties.nearPlane;
                float zFar = properties.reverseDepth ? properties.nearPlane : properties.farPlane;
                if (properties.isOrthographic)
                {
                    if (properties.Handedness == Handedness.Left)
                    {
                        // Height is divided by the aspect ratio, so with the default 2 by 2 size
                        // and aspect 2 the volume is 2 wide and 1 tall.
                        Matrix result = Matrix.OrthoLH(properties.orthoWidth, properties.orthoHeight * (1f / AspectRatio), zNear, zFar);

                        // Overwrites the third-row x and y terms, which adds LensShift times
                        // view-space z to clip x and y.
                        result.M31 = LensShift.X;
                        result.M32 = LensShift.Y;

                        return result;
                    }
                    else
                    {
                        // Same as the left-handed branch apart from the handedness of the builder.
                        Matrix result = Matrix.OrthoRH(properties.orthoWidth, properties.orthoHeight * (1f / AspectRatio), zNear, zFar);
                        result.M31 = LensShift.X;
                        result.M32 = LensShift.Y;
                        return result;
                    }
                }
                
                // not orthographic.
                if (properties.Handedness == Handedness.Left)
                {
                    // The field of view is converted from degrees; for example, 45 becomes about
                    // 0.785 radians.
                    Matrix projection = Matrix.PerspectiveFovLH(
                        properties.fieldOfView * Maths.ConstsF.DegreesToRadians,
                        properties.aspectRatio,
                        zNear,
                        zFar);

                    // In perspective, w also grows with z, so after the divide this shift becomes
                    // a constant offset of the image in normalized device coordinates.
                    projection.M31 = LensShift.X;
                    projection.M32 = LensShift.Y;

                    return projection;
                }
                else
                {
                    Matrix result = Matrix.PerspectiveFovRH(
                        properties.fieldOfView * Maths.ConstsF.DegreesToRadians,
                        properties.aspectRatio,
                        zNear,
                        zFar);
                    result.M31 = LensShift.X;
                    result.M32 = LensShift.Y;
                    return result;
                }
            }
        }

        /// <summary>
        /// A vector used to calculate circle of confusion for depth of field
        /// </summary>
        /// <remarks>
        /// What this means is:
        /// float curDist = (z - cocfactors.X) * cocfactors.Y * (z / cocfactors.Z
        /// curDist /= min(z, cocfactors.W)
        /// curDist = abs(curDist)
        /// </remarks>
        public SharpDX.Vector4 CocFactors
        {
            get
            {
                return properties.cocFactors;
            }
            set
            {
                properties.cocFactors = value;
            }
        }

        /// <summary>
        /// The camera's View Matrix, computed from Interest and Rotation
        /// </summary>
        public Matrix ViewMatrix
        {
            get
            {
                // A custom view is returned as given; position and orientation are then only
                // outputs written by SetCustomView.
                if (properties.useCustomView)
                    return properties.customView;

                // Builds the world-to-camera transform: with SharpDX row vectors, a point p maps
                // to (p - position) rotated by the inverse orientation. For example, identity
                // orientation at position (0, 0, -5) gives translation (0, 0, 5), so the world
                // origin lands 5 units along the camera's +Z.
                Quaternion AntiRotation = Quaternion.Invert(properties.orientation);
                Vector3 RotatedPosition = Vector3.Transform(properties.position, AntiRotation);
                Matrix View = Matrix.RotationQuaternion(AntiRotation);
                View.TranslationVector = -RotatedPosition;

                return View;
            }
        }
        /// <summary>
        /// Use this inverted matrix to alter position and rotation rather than the camera's properties
        /// </summary>
        public Matrix InverseViewMatrix
        {
            // Computed by inverting ViewMatrix on every read, so it follows a custom view too.
            get { return Matrix.Invert(ViewMatrix); }
        }
        /// <summary>
        /// The camera frustum. Inefficient to get this each time
        /// </summary>
        public BoundingFrustum Frustum
        {
            // Multiplies view by projection in row-vector order and builds a new frustum on each
            // read.
            get { return new BoundingFrustum(ViewMatrix * ProjectionMatrix); }
        }
        /// <summary>
        /// To easily fill a constant buffer for the camera
        /// </summary>
        public Interop.CameraConstantBuffer CameraConstantBuffer
        {
            get
            {
                // Filled through SetConstantBuffer with its default transpose, so the matrices
                // come back transposed.
                Interop.CameraConstantBuffer cbuffer = new Interop.CameraConstantBuffer();
                SetConstantBuffer(ref cbuffer);
                return cbuffer;
            }
        }

        public void SetConstantBuffer(ref Interop.CameraConstantBuffer cbuffer, bool transpose = true)
        {
            // Position and planes come straight from properties. With a custom view they are the
            // values SetCustomView decomposed, and reverseDepth does not swap them here.
            cbuffer.CameraPosition = properties.position;
            cbuffer.FarPlane = properties.farPlane;
            cbuffer.NearPlane = properties.nearPlane;
            cbuffer.View = ViewMatrix;
            cbuffer.Projection = ProjectionMatrix;
            // The inverses and the view-projection product are all computed before any transpose,
            // so they are taken on the untransposed matrices.
            cbuffer.InverseView = Matrix.Invert(cbuffer.View);
            cbuffer.InverseProjection = Matrix.Invert(cbuffer.Projection);
            cbuffer.ViewProjection = cbuffer.View * cbuffer.Projection;
            cbuffer.InverseViewProjection = Matrix.Invert(cbuffer.ViewProjection);
            cbuffer.COCFactors = properties.cocFactors;
            // Transposing every matrix converts from SharpDX's row-vector layout for shaders that
            // read column-major data; pass false to keep the SharpDX layout.
            if (transpose)
            {
                cbuffer.InverseProjection.Transpose();
                cbuffer.InverseView.Transpose();
                cbuffer.InverseViewProjection.Transpose();
                cbuffer.Projection.Transpose();
                cbuffer.View.Transpose();
                cbuffer.ViewProjection.Transpose();
            }
        }

    }
}
