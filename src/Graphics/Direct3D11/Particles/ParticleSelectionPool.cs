/*
 * Reuses ParticleSelection objects: AcquireSelection hands out an idle one or builds a new one
 * with the supplied builder, and records it as in use. Reset marks every handed-out selection as
 * idle again without disposing it, so each may be returned by a later acquire. Dispose releases
 * both in-use and idle selections.
 */
using System;
using System.Collections.Generic;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    public class ParticleSelectionPool : IDisposable
    {
        private Func<ParticleSelection> particleSelectionBuilder;

        private Stack<ParticleSelection> available = new Stack<ParticleSelection>();
        private Stack<ParticleSelection> inuse = new Stack<ParticleSelection>();

        public ParticleSelectionPool(Func<ParticleSelection> particleSelectionBuilder)
        {
            this.particleSelectionBuilder = particleSelectionBuilder;
        }

        public ParticleSelection AcquireSelection()
        {
            // New selections are built only when no idle one remains, so the pool grows to the
            // largest number acquired between resets.
            if (available.Count > 0)
            {
                var selection = available.Pop();
                inuse.Push(selection);
                return selection;
            }

            var created = particleSelectionBuilder();
            inuse.Push(created);
            return created;
        }

        /// <summary>
        /// Callers must stop using earlier selections after this, since the same objects can be
        /// handed out again.
        /// </summary>
        public void Reset()
        {
            while (inuse.Count > 0)
            {
                available.Push(inuse.Pop());
            }
        }

        public void Dispose()
        {
            while (inuse.Count > 0)
                inuse.Pop().Dispose();
            while (available.Count > 0)
                available.Pop().Dispose();
        }

    }
}
