/*
 * Builds the engine's Light objects and their settings objects from plain parameters, and reads
 * derived data such as directions and cameras back from a Light. Each Join method fills one Light
 * with a fixed LightType and only the properties that kind of light uses. The settings builders
 * for shadow maps, volumetrics and intensity maps produce the objects those Join methods accept as
 * optional arguments. The read-side methods forward to Light and guard only against a null light,
 * returning a neutral value. No method keeps state, so calls may come in any order.
 */
namespace SeldaVik.Library.Graphics.Lights
{
    using System.Runtime.InteropServices;
    using SeldaVik.Core.Attributes;
    using SeldaVik.Core.Graphics;
    using SeldaVik.Core.Graphics.Lights;
    using SeldaVik.Core.Maths;
    using SeldaVik.Runtime;
    using SeldaVik.Runtime.Attributes;
    using SharpDX;

    /// <summary>
    /// Describes functions for creating lights.
    /// </summary>
    [FunctionLibrary("LightsBasic")]
    [ComVisible(false)]
    public static class LightsBasic
    {
        #region Join

        /// <summary>
        /// Builds a point light. Only position, colour, radius and the flags are set; orientation,
        /// field of view and the shadow, volumetric and intensity-map settings keep whatever Light
        /// itself initialises them to.
        /// </summary>
        [Metadata("flt.library.graphics.lights.point.join", "PointLight", "Join", SubCategory = "Basic", Author = "author")]
        [Operator(false)]
        [Slicewise(false)]
        [ViewportDisplay]
        public static Light JoinPointLight(
            [ViewportTool(ViewportToolType.Translate)] Vector3 position,
            [Default(new[] { 1f, 1f, 1f, 1f })] Color4 color,
            float attenuationEnd = 1,
            float ambientOcclusionFactor = 1,
            bool applyOnTransparentObjects = false,
            bool enabled = true)
        {
            // attenuationEnd is stored as Radius, the value SpotLights later uses as the default
            // far plane and as the segment length.
            return new Light
            {
                Enabled = enabled,
                ApplyOnTransparent = applyOnTransparentObjects,
                Color = color,
                LightType = LightType.Point,
                Position = position,
                Radius = attenuationEnd,
                AmbientOcclusionFactor = ambientOcclusionFactor
            };
        }

        /// <summary>
        /// Builds a directional light, which gets an orientation but no position or radius; the
        /// default quaternion (0, 0, 0, 1) is the identity rotation.
        /// </summary>
        [Metadata("flt.library.graphics.lights.directional.join", "DirectionalLight", "Join", SubCategory = "", Author = "author")]
        [Operator(false)]
        [Slicewise(false)]
        [ViewportDisplay]
        public static Light JoinDirectionalLight(
            [Default(new[] { 0f, 0f, 0f, 1f })] Quaternion orientation,
            [Default(new[] { 1f, 1f, 1f, 1f })] Color4 color,
            float ambientOcclusionFactor = 1,
            bool applyOnTransparentObjects = false,
            bool castShadows = false,
            ShadowMapSettings shadowSettings = null,
            VolumetricSettings volumetricSettings = null,
            IntensityMapSettings intensityMapSettings = null,
            bool enabled = true)
        {
            // Each null settings argument is replaced by a newly constructed default object, so
            // the returned light carries no null shadow, volumetric or intensity-map settings, and
            // lights built with defaults do not share one settings instance.
            return new Light
            {
                Enabled = enabled,
                Orientation = orientation,
                Color = color,
                ApplyOnTransparent = applyOnTransparentObjects,
                AmbientOcclusionFactor = ambientOcclusionFactor,
                LightType = LightType.Directional,
                CastShadows = castShadows,
                ShadowMapSettings = shadowSettings ?? new ShadowMapSettings(),
                VolumetricSettings = volumetricSettings ?? new VolumetricSettings(),
                IntensityMapSettings = intensityMapSettings ?? new IntensityMapSettings()
            };
        }

        /// <summary>
        /// Builds a spot light, which needs both a position and an orientation, plus a cone set by
        /// fov and fovDecay. It takes no volumetric settings, so VolumetricSettings stays at
        /// Light's own initial value.
        /// </summary>
        [Metadata("flt.library.graphics.lights.spot.join", "SpotLight", "Join", SubCategory = "", Author = "author")]
        [Operator(false)]
        [Slicewise(false)]
        [ViewportDisplay]
        public static Light JoinSpotLight(
            [ViewportTool(ViewportToolType.Translate)]
            [Default(new[] { 0f, 5f, 0f })] Vector3 position,
            [Default(new[] { 0f, 0f, 0f, 1f })] Quaternion orientation,
            [Default(new[] { 1f, 1f, 1f, 1f })] Color4 color,
            float fov = 45.0f,
            float fovDecay = 10.0f,
            float attenuationEnd = 1,
            float ambientOcclusionFactor = 1,
            bool applyOnTransparentObjects = false,
            bool castShadows = false,
            bool enabled = true,
            ShadowMapSettings shadowSettings = null,
            IntensityMapSettings intensityMapSettings = null)
        {
            // The two settings objects it accepts get the same null-to-default replacement as the
            // directional light, and attenuationEnd again becomes Radius.
            return new Light
            {
                Enabled = enabled,
                Position = position,
                Color = color,
                Radius = attenuationEnd,
                AmbientOcclusionFactor = ambientOcclusionFactor,
                ApplyOnTransparent = applyOnTransparentObjects,
                FieldOfView = fov,
                FieldOfViewDecay = fovDecay,
                LightType = LightType.Spot,
                Orientation = orientation,
                CastShadows = castShadows,
                ShadowMapSettings = shadowSettings ?? new ShadowMapSettings(),
                IntensityMapSettings = intensityMapSettings ?? new IntensityMapSettings()
            };
        }

        #endregion

        #region Data

        [Metadata("flt.library.graphics.lights.getpoint", "GetPoint", "Light", SubCategory = "", Author = "author")]
        [Operator(false)]
        [Slicewise(false)]
        public static PointLight GetPoint(Light light)
        {
            // A null light yields default(PointLight) rather than reaching the interop call.
            if (light == null)
            {
                return default(PointLight);
            }

            return light.GetPointLightForInterop();
        }

        [Metadata("flt.library.graphics.lights.getdirection", "GetDirection", "Light", SubCategory = "", Author = "author")]
        [Operator(false)]
        [Slicewise(false)]
        public static Vector3 GetDirection(Light light)
        {
            // A null light yields Vector3.Zero.
            if (light == null)
            {
                return Vector3.Zero;
            }

            return light.Direction;
        }

        /// <summary>
        /// Builds a camera from the spot light, passing nearPlane through unchanged.
        /// </summary>
        [Metadata("flt.library.graphics.lights.getspotcamera", "GetSpotCamera", "Light", SubCategory = "", Author = "author")]
        [Operator(false)]
        [Slicewise(false)]
        public static Camera GetSpotCamera(Light light, float nearPlane = 0.01f)
        {
            if (light == null)
            {
                // A null light yields a default-constructed Camera instead of null.
                return new Camera();
            }

            return light.GetSpotLightCamera(nearPlane);
        }

        /// <summary>
        /// Fits a camera to boundingBox for a directional light; inflate (default 3) is handed to
        /// Light.FitDirectionalLightCamera as it stands.
        /// </summary>
        [Metadata("flt.library.graphics.lights.fitdirectionalcamera", "FitDirectionalCamera", "Light", SubCategory = "", Author = "author")]
        [Operator(false)]
        [Slicewise(false)]
        public static Camera FitDirectionalCamera(Light light, BoundingBox boundingBox, float inflate = 3f)
        {
            if (light == null)
            {
                return new Camera();
            }

            return light.FitDirectionalLightCamera(boundingBox, inflate);
        }

        #endregion

        #region Shadow map settings

        /// <summary>
        /// Packs shadow-map parameters into the object the Join methods accept as shadowSettings.
        /// mapSize is stored as ShadowMapWidth and UserBoundingBox as FitUserBoundingBox.
        /// </summary>
        [Metadata("flt.library.graphics.lights.shadowmapsettings", "ShadowMapSettings", "Light", SubCategory = "", Author = "author")]
        [Operator(false)]
        [Slicewise(false)]
        public static ShadowMapSettings ShadowMapSettings(
            [Order(20)]
            BoundingBox UserBoundingBox,
            ShadowFilter Filter = ShadowFilter.None,
            float bias = 0.001f,
            float filterWidth = 1,
            int mapSize = 512,
            ShadowFitMode DirectionalFit = ShadowFitMode.Camera,
            float inflateBounds = 3f)
        {
            return new ShadowMapSettings
            {
                Filter = Filter,
                Bias = bias,
                FilterWidth = filterWidth,
                ShadowMapWidth = mapSize,
                FitMode = DirectionalFit,
                FitUserBoundingBox = UserBoundingBox,
                InflateBounds = inflateBounds
            };
        }

        /// <summary>
        /// Builds VolumetricSettings for JoinDirectionalLight. enabled defaults to false, so an
        /// object made with defaults carries the parameters with the effect switched off; the
        /// density volume has its own switch, enableDensityVolume, also off by default.
        /// </summary>
        [Metadata("flt.library.graphics.lights.volumetricsettings", "VolumetricSettings", "Light", SubCategory = "", Author = "author")]
        [Operator(false)]
        [Slicewise(false)]
        public static VolumetricSettings Volumetric(
            [Order(20)]
            Matrix volumeDensityTransform,
            bool enabled = false,
            float scatteringFactor = 0.5f,
            float lightIntensityModifier = 1.0f,
            VolumetricSettingsRayStepCount rayStepCount = VolumetricSettingsRayStepCount._64,
            bool enableDensityVolume = false,
            int densityVolumeIndex = 0,
            float densityVolumeFactor = 0.5f)
        {
            // The rayStepCount enum value, such as _64, is stored unchanged in a lower-case
            // member.
            return new VolumetricSettings
            {
                Enabled = enabled,
                EnableDensityVolume = enableDensityVolume,
                VolumeDensityTransform = volumeDensityTransform,
                DensityVolumeIndex = densityVolumeIndex,
                rayStepCount = rayStepCount,
                DensityVolumeFactor = densityVolumeFactor,
                ScatteringFactor = scatteringFactor,
                LightIntensityModifier = lightIntensityModifier
            };
        }

        /// <summary>
        /// Builds IntensityMapSettings for the directional and spot Join methods; like the
        /// volumetric settings it stays disabled unless enabled is passed as true.
        /// </summary>
        [Metadata("flt.library.graphics.lights.intensitymapsettings", "IntensityMapSettings", "Light", SubCategory = "", Author = "author")]
        [Operator(false)]
        [Slicewise(false)]
        public static IntensityMapSettings IntensityMap(
            [Order(20)]
            Matrix mapTransform,
            bool enabled = false,
            LightMapMode mode = LightMapMode.IntensityMultiply,
            float intensityFactor = 1f,
            int intensityTextureIndex = 0)
        {
            // mapTransform is stored as TextureTilingTransform.
            return new IntensityMapSettings
            {
                Enabled = enabled,
                Mode = mode,
                IntensityFactor = intensityFactor,
                IntensityTextureIndex = intensityTextureIndex,
                TextureTilingTransform = mapTransform
            };
        }
        #endregion
    }
}
