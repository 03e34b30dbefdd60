/*
 * Holds emit count, particle capacity and emit offset, plus this frame's count and start offset.
 */
using SharpDX;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    public struct ParticleEmitData
    {
        public uint EmitCount;
        public uint MaxParticles;
        public uint EmitOffset;
        public uint ThisFrameCount;
        public uint ThisFrameStartOffset;
        /// <summary>
        /// Pads the five 4-byte fields (20 bytes) up to 32 bytes, a multiple of 16.
        /// </summary>
        private Vector3 dummy;
    }
}
