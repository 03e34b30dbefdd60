/*
 * Each member's numeric value equals its step count, so casting to int yields 16 through 256.
 */
using SeldaVik.Core.Attributes;

namespace SeldaVik.Core.Graphics.Lights
{
    public enum VolumetricSettingsRayStepCount
    {
        _16 = 16,

        _32 = 32,

        _64 = 64,

        _96 = 96,

        _128 = 128,

        _256 = 256
    }
}
