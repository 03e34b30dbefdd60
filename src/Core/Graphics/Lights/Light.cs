/*
 * Holds the editable description of one light and its per-feature settings objects, and derives
 * the matrices a shadow or spot pass needs from them. Light stores a position, an orientation
 * quaternion, a color and a range. Direction rotates +Z by the orientation, and ViewLH and
 * ProjectionLH build on Direction, Position, FieldOfView and Radius.
 */
using SeldaVik.Core.Collections;
using SeldaVik.Core.Maths;
using SharpDX;
using System;
using System.Linq;

namespace SeldaVik.Core.Graphics.Lights
{
    /// <summary>
    /// Settings for scaling a light's intensity by a texture. The constructor leaves them disabled,
    /// with an identity tiling transform, a factor of 1 and texture index 0.
    /// </summary>
    public class IntensityMapSettings
    {
        public bool Enabled;
        public LightMapMode Mode;
        public Matrix TextureTilingTransform;
        public float IntensityFactor;
        public int IntensityTextureIndex;

        public IntensityMapSettings()
        {
            Enabled = false;
            Mode = LightMapMode.IntensityMultiply;
            TextureTilingTransform = Matrix.Identity;
            IntensityFactor = 1;
            IntensityTextureIndex = 0;
        }
    }

    public class Light
    {
        public bool Enabled { get; set; }
        public Vector3 Position { get; set; }
        public Quaternion Orientation { get; set; }
        public Color4 Color { get; set; }
        public LightType LightType { get; set; }
        public float Radius { get; set; }
        public float AmbientOcclusionFactor { get; set; }
        public float FieldOfView { get; set; }
        public float FieldOfViewDecay { get; set; }
        public bool ApplyOnTransparent { get; set; }
        public bool CastShadows { get; set; }
        public ShadowMapSettings ShadowMapSettings { get; set; }
        public ShadowCubeSettings ShadowCubeSettings { get; set; }
        public VolumetricSettings VolumetricSettings { get; set; }
        public IntensityMapSettings IntensityMapSettings { get; set; }

        /// <summary>
        /// The defaults describe an enabled white directional light with a range of 5 and a 45
        /// degree cone. Each settings object is created fresh here, so two lights share one only if
        /// a caller assigns it.
        /// </summary>
        public Light()
        {
            Position = Vector3.Zero;
            Orientation = Quaternion.Identity;
            Color = Color4.White;
            Radius = 5;
            LightType = LightType.Directional;
            FieldOfView = 45.0f;
            FieldOfViewDecay = 1.0f;
            ApplyOnTransparent = false;
            Enabled = true;
            CastShadows = false;
            ShadowMapSettings = new ShadowMapSettings();
            ShadowCubeSettings = new ShadowCubeSettings();
            VolumetricSettings = new VolumetricSettings();
            IntensityMapSettings = new IntensityMapSettings();
        }

        /// <summary>
        /// Multiplies the RGB channels by alpha, so alpha acts as intensity: color (1, 0.5, 0) with
        /// alpha 0.5 yields (0.5, 0.25, 0).
        /// </summary>
        public Color3 GetLightColor()
        {
            return ((Color3)Color) * Color.Alpha;
        }

        /// <summary>
        /// Creates a view matrix for the light camera.
        /// </summary>
        public Matrix ViewLH
        {
            get
            {
                Vector3 up = Vector3.Up;
                Vector3 direction = Direction;
                Vector3 position = Position;
                float dot;
                Vector3.Dot(ref up, ref direction, out dot);
                // LookAtLH needs an up vector that is not parallel to the view direction. When the
                // light points exactly straight up or down, Left is used instead.
                if (Math.Abs(dot) == 1)
                {
                    up = Vector3.Left;
                }
                var target = Position + Direction;
                Matrix result;
                Matrix.LookAtLH(ref position, ref target, ref up, out result);
                return result;
            }
        }
        /// <summary>
        /// Creates a projection matrix from the light camera.
        /// </summary>
        public Matrix ProjectionLH(float near, float? far)
        {
            // FieldOfView is stored in degrees and converted to radians here. The aspect ratio of
            // 1 gives a square frustum.
            float fov = FieldOfView * ConstsF.DegreesToRadians;
            float aspect = 1;
            float znear = near;
            // A null far plane falls back to Radius, so the frustum ends where the light's range
            // ends.
            float zfar = far == null ? Radius : far.Value;
            return Matrix.PerspectiveFovLH(fov, aspect, znear, zfar);
        }

        /// <summary>
        /// Gets the direction of the positive z-axis.
        /// </summary>
        public Vector3 Direction
        {
            // Rotates the local +Z axis by Orientation and normalizes it, so an identity
            // orientation gives (0, 0, 1).
            get { return Vector3.Normalize(Vector3.Transform(Vector3.UnitZ, Orientation)); }
        }
    }
}
