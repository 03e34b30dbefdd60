/*
 * Per-light options for volumetric scattering, disabled by default. The constructor sets
 * rayStepCount to _64, an identity density-volume transform, scattering and intensity factors of
 * 1, and a density factor of 0.5 with the density volume off.
 */
using SeldaVik.Core.Maths;

using SharpDX;

namespace SeldaVik.Core.Graphics.Lights
{
    public class VolumetricSettings
    {

        public bool Enabled;
        public VolumetricSettingsRayStepCount rayStepCount;
        public Matrix VolumeDensityTransform;
        public float ScatteringFactor;
        public float DensityVolumeFactor;
        public float LightIntensityModifier;
        public int DensityVolumeIndex;
        public bool EnableDensityVolume;

        public VolumetricSettings()
        {
            Enabled = false;
            VolumeDensityTransform = Matrix.Identity;
            ScatteringFactor = 1;
            DensityVolumeFactor = 0.5f;
            DensityVolumeIndex = 0;
            EnableDensityVolume = false;
            rayStepCount = VolumetricSettingsRayStepCount._64;
            LightIntensityModifier = 1;
        }
    }
}
