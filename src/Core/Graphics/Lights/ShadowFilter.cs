/*
 * Shadow-map filtering choice: none, box or gather PCF over square kernels from 3x3 to 9x9, disc
 * PCF, or contact hardening.
 */
using SeldaVik.Core.Attributes;
using SharpDX;

namespace SeldaVik.Core.Graphics.Lights
{
    public enum ShadowFilter
    {
        None,

        PcfBox3x3,

        PcfBox5x5,

        PcfBox7x7,

        PcfBox9x9,

        PcfGather3x3,

        PcfGather5x5,

        PcfGather7x7,

        PcfGather9x9,

        PcfDisc,

        ContactHardening
    }
}
