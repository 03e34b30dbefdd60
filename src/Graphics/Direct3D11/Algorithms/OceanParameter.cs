/*
 * Ocean parameters in sequential layout, so the fields stay in declared order when copied as raw
 * bytes. Four 4-byte fields, an 8-byte Vector2 and three more 4-byte fields make 36 bytes.
 */
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using System.Resources;
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11.Algorithms {
    [StructLayout( LayoutKind.Sequential )]
    public struct OceanParameter {
        public int dmap_dim;
        public float patch_length;
        public float time_scale;
        public float wave_amplitude;
        public Vector2 wind_dir;
        public float wind_speed;
        public float wind_dependency;
        public float choppy_scale;
    }
}
