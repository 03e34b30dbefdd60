/*
 * Converts a Light into the plain structs and Camera objects the renderer consumes. The ForInterop
 * methods copy position, range and ambient occlusion factor, and they multiply color by alpha
 * through GetLightColor. The camera methods build either a perspective camera for spot lights or
 * an orthographic camera fitted around a box for directional lights, the latter through
 * ShadowMapUtilities.
 */
using System;
using SeldaVik.Core.Maths;

using SharpDX;

namespace SeldaVik.Core.Graphics.Lights
{
    public static class LightExtensionMethods
    {
        public static DirectionalLight GetDirectionalForInterop(this Light light)
        {
            DirectionalLight directionalLight;
            directionalLight.Color = (Vector3)light.GetLightColor();
            directionalLight.Direction = Vector3.Transform(Vector3.UnitZ, light.Orientation);
            directionalLight.AOFactor = light.AmbientOcclusionFactor;
            return directionalLight;
        }

        public static PointLight GetPointLightForInterop(this Light light)
        {
            PointLight pointLight;
            pointLight.Position = light.Position;
            // The light's Radius becomes the distance at which the point light's falloff reaches
            // zero.
            pointLight.AttenuationEnd = light.Radius;
            pointLight.AmbientOcclusionFactor = light.AmbientOcclusionFactor;
            pointLight.Color = (Vector3)light.GetLightColor();
            return pointLight;
        }

        public static SpotLight GetSpotLightForInterop(this Light light)
        {
            SpotLight spotLight;
            spotLight.Position = light.Position;
            spotLight.Color = (Vector3)light.GetLightColor();
            spotLight.Radius = light.Radius;
            spotLight.Direction = Vector3.Transform(Vector3.UnitZ, light.Orientation);
            // Angles are stored in degrees on Light and converted to radians for the struct, the
            // decay included.
            spotLight.Fov = light.FieldOfView * ConstsF.DegreesToRadians;
            spotLight.FovDecay = light.FieldOfViewDecay * ConstsF.DegreesToRadians;
            spotLight.AOFactor = light.AmbientOcclusionFactor;
            return spotLight;
        }

        public static Camera GetSpotLightCamera(this Light light, float nearPlane)
        {
            Vector3 lightDir = light.Direction;
            Vector3 up = Vector3.Up;
            float dot;
            Vector3.Dot(ref up, ref lightDir, out dot);
            if (Math.Abs(dot) == 1)
            {
                up = Vector3.Left;
            }
            // The far plane equals Radius and the aspect is 1, matching Light.ProjectionLH when no
            // far value is given. FieldOfView stays in degrees on the Camera.
            Camera lightCamera = new Camera();
            lightCamera.AspectRatio = 1.0f;
            lightCamera.Orientation = light.Orientation;
            lightCamera.Position = light.Position;
            lightCamera.FarPlane = light.Radius;
            lightCamera.NearPlane = nearPlane;
            lightCamera.Orthographic = false;
            lightCamera.FieldOfView = light.FieldOfView;

            return lightCamera;
        }

        /// <summary>
        /// Fits a directional light to a bounding box
        /// </summary>
        public static Camera FitDirectionalLightCamera(this Light light, BoundingBox boundingBox, float inflate = 1)
        {
            // Uses the largest side so the square view covers the box in every direction. A box of
            // size (4, 10, 6) gives maxStretch 10 and width 5, and with inflate 1 the camera depth
            // limits become -5 to 5, the same range FromBoundingBox builds into the projection.
            float maxStretch = boundingBox.Size().MaxComponent();
            Matrix lightView, lightProj;
            ShadowMapUtilities.FromBoundingBox(light.Direction, boundingBox, inflate, out lightView, out lightProj);

            float width = maxStretch * 0.5f;
            Camera camera = new Camera();
            camera.Orthographic = true;
            camera.AspectRatio = 1;
            camera.SetCustomProjection(lightProj, -width * inflate, width * inflate);
            camera.SetCustomView(lightView);
            return camera;
        }
    }
}
