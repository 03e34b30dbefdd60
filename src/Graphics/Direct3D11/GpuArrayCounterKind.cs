/*
 * Counter kinds for GPU arrays: ElementCount (value 0), FixedValue and Uav.
 */
using System.Resources;

namespace SeldaVik.Graphics.Direct3D11 {
    public enum GpuArrayCounterKind {
        ElementCount, FixedValue, Uav
    }
}
