/*
 * Builds orthographic view and projection matrices, or ready Camera objects, that enclose a region
 * seen along a light direction for shadow mapping. Every path reduces its input to a center and
 * one extent. A bounding box gives its center and largest side; a view-projection gives the
 * average of its eight world-space frustum corners and the length of one corner-to-corner
 * diagonal. The center-and-extent FromBoundingBox then builds the matrices, and the Camera methods
 * pass near and far limits equal to its depth range.
 */
using SeldaVik.Core.Maths;
using SeldaVik.Core.Maths.Spatial;
using SharpDX;

namespace SeldaVik.Core.Graphics.Lights
{
    public static class ShadowMapUtilities
    {
        // Creates a camera projection and view matrix around a center with an extent around this center
        public static void FromBoundingBox(Vector3 lightDir, Vector3 center, float extent, float inflate, out Matrix lightMatView, out Matrix lightMatProj)
        {
            // The eye sits extent units back from the center, against the light direction, and
            // looks at the center.
            Vector3 inflatedBoundingBoxSize = lightDir * extent;
            lightMatView = MathUtils.SafeLookAtLH(center - inflatedBoundingBoxSize, center, Vector3.UnitY, Vector3.UnitX);

            float halfStretch = extent * 0.5f;
            // The cross-section is a square of side extent, and inflate widens only the depth:
            // extent 10 and inflate 3 give x and y in -5..5 and depth in -15..15.
            lightMatProj = Matrix.OrthoOffCenterLH(-halfStretch, halfStretch, -halfStretch, halfStretch, -halfStretch * inflate, halfStretch * inflate);
        }

        public static void FromBoundingBox(Vector3 lightDir, BoundingBox boundingBox, float inflate, out Matrix lightMatView, out Matrix lightMatProj)
        {
            Vector3 center = boundingBox.Center();
            float boundingBoxSize = boundingBox.Size().MaxComponent();
            FromBoundingBox(lightDir, center, boundingBoxSize, inflate, out lightMatView, out lightMatProj);
        }

        public static void FromViewProjection(Vector3 lightDir, Matrix viewProj, float inflate, out Matrix lightMatView, out Matrix lightMatProj)
        {
            Matrix invViewProj = Matrix.Invert(viewProj);
            Vector3[] frustumVolume = new Vector3[8];
            Vector3 worldCenter = Vector3.Zero;

            for (int i = 0; i < 8; i++)
            {
                // Inverting the view-projection maps the clip-space corners back to world space.
                // TransformCoordinate divides by w, which undoes a perspective projection.
                frustumVolume[i] = Vector3.TransformCoordinate(frustrumCorners[i], invViewProj);
                worldCenter += frustumVolume[i];
            }
            worldCenter /= 8;

            // Corners 0 and 6 are opposite, near top-left and far bottom-right, so this is a full
            // diagonal of the frustum volume.
            Vector3 diagonal = frustumVolume[6] - frustumVolume[0];
            float diagonalLength = diagonal.Length();

            FromBoundingBox(lightDir, worldCenter, diagonalLength, inflate, out lightMatView, out lightMatProj);
        }

        public static Camera CreateOrthographicShadowCamera(Vector3 lightDir, BoundingBox boundingBox, float inflate)
        {
            Vector3 center = boundingBox.Center();
            float extent = MathUtils.MaxComponent(boundingBox.Size());
            float width = extent * 0.5f;

            Matrix shadowView;
            Matrix shadowProj;
            ShadowMapUtilities.FromBoundingBox(lightDir, center, extent, inflate, out shadowView, out shadowProj);

            Camera shadowCamera = new Camera();
            shadowCamera.AspectRatio = 1;
            shadowCamera.SetCustomView(shadowView);
            // The limits are plus and minus half the extent times inflate, equal to the depth
            // range FromBoundingBox builds.
            shadowCamera.SetCustomProjection(shadowProj, -width * inflate, width * inflate);
            shadowCamera.Orthographic = true;
            return shadowCamera;
        }

        public static Camera CreateOrthographicShadowCamera(Vector3 lightDir, Matrix viewProj, float inflate)
        {
            Matrix invViewProj = Matrix.Invert(viewProj);
            Vector3[] frustumVolume = new Vector3[8];
            Vector3 worldCenter = Vector3.Zero;

            for (int i = 0; i < 8; i++)
            {
                frustumVolume[i] = Vector3.TransformCoordinate(frustrumCorners[i], invViewProj);
                worldCenter += frustumVolume[i];
            }
            worldCenter /= 8;

            Vector3 diagonal = frustumVolume[6] - frustumVolume[0];
            float diagonalLength = diagonal.Length();

            // Half the diagonal equals the halfStretch computed inside FromBoundingBox, so the
            // camera limits match the projection's depth range.
            float halfLength = diagonalLength * 0.5f;

            Matrix shadowView;
            Matrix shadowProj;

            ShadowMapUtilities.FromBoundingBox(lightDir, worldCenter, diagonalLength, inflate, out shadowView, out shadowProj);

            Camera shadowCamera = new Camera();
            shadowCamera.AspectRatio = 1;
            shadowCamera.SetCustomView(shadowView);
            shadowCamera.SetCustomProjection(shadowProj, -halfLength * inflate, halfLength * inflate);
            shadowCamera.Orthographic = true;
            return shadowCamera;
        }

        /// <summary>
        /// Corners of the clip-space cube with x and y in -1..1 and depth 0 for the first four
        /// (near) and 1 for the last four (far), both quads listed in the same winding.
        /// </summary>
        private static Vector3[] frustrumCorners = new Vector3[]
        {
            new Vector3(-1, 1, 0f), new Vector3(1, 1, 0f), new Vector3(1, -1, 0f), new Vector3(-1, -1, 0f),
            new Vector3(-1, 1, 1f), new Vector3(1, 1, 1f), new Vector3(1, -1, 1f), new Vector3(-1, -1, 1f)
        };
    }
}
