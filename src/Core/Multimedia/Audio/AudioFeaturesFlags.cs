/*
 * Bit flags selecting audio features to compute. Each of the eleven members is a distinct power of
 * two, so any set combines with |, and all of them together give 2047.
 */
using System;

namespace SeldaVik.Core.Multimedia.Audio {
    [Flags]
    public enum AudioFeaturesFlags {
        RMS = 1,
        PeakEnergy = 2,
        ZeroCrossingRate = 4,
        SpectralCentroid = 8,
        SpectralCrest = 16,
        SpectralFlatness = 32,
        EnergyDifference = 64,
        SpectralDifference = 128,
        SpectralDifferenceHWR = 256,
        HighFrequencyContent = 512,
        PitchYin = 1024,
    }
}
