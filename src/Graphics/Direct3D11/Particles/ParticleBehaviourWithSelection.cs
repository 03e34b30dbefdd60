/*
 * Pairs a particle selector with the list of behaviours to run on it.
 */
using System.Collections.Generic;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    public class ParticleBehaviourWithSelection
    {
        public IParticleSelector Selection;
        public IReadOnlyList<IParticleBehaviour> Behaviours;
    }
}
