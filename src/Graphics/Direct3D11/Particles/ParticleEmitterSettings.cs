/*
 * Holds an emission rate and an emit count as plain settable properties.
 */
namespace SeldaVik.Graphics.Direct3D11.Particles
{
    using SeldaVik.Core.Attributes;
    using SeldaVik.Runtime.Attributes;

    public sealed class ParticleEmitterSettings
    {
        public EmitterRate Rate { get; set; }
        public int EmitCount { get; set; }
    }
}
