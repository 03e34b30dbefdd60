/*
 * Pairs a particle selection with the list of behaviours applied to it.
 */
using System.Collections.Generic;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    public sealed class ParticleSelectionProcessor
    {
        public ParticleSelection                 Selection;
        public IReadOnlyList<IParticleBehaviour> Behaviour;
    }
}
