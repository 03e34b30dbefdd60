/*
 * Modes applied to volume noise values. Pass is value 0 and the default.
 */
using SharpDX.Direct3D;
using System.Resources;

namespace SeldaVik.Graphics.Direct3D11.Algorithms {
    public enum VolumeNoiseMode {
        Pass, Absolute, OverOrZero, AbsoluteOverOrZero, Min, AbsoluteMin
    }
    
}
