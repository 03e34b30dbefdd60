/*
 * Lets callers test whether a particle attribute is stored, then fetch a read or write buffer view
 * for it.
 */
namespace SeldaVik.Graphics.Direct3D11.Particles
{
    public interface IParticleDataStore
    {
        bool HasAttribute(ParticleAttribute attribute);

        StructuredBufferReadView GetReadView(ParticleAttribute attribute);

        StructuredBufferWriteView GetWriteView(ParticleAttribute attribute);
    }
}
