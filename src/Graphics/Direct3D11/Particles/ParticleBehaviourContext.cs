/*
 * Holds the per-dispatch state that particle behaviours see: the shared count handler and resource
 * binder, plus the current bind results, start slots and optional selection.
 * ApplyBindingRequirements binds the requested particle attributes from slot 0 and records how
 * many slots were used, so a behaviour can put its own resources after them.
 * DetachBindingRequirements disposes those bind results and resets the slots. DispatchAll runs
 * over the attached selection through its indirect arguments when there is one, and over all
 * particles through the count handler when there is not.
 */
using SeldaVik.Core;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    // mutably wrapped data
    public class ParticleBehaviourContext : IParticleBehaviourContext
    {
        private readonly IParticleCountHandler particleCountHandler;
        private readonly ParticlesResourceBinder resourceBinder;

        //mutable members
        private int maxCount;

        private ParticleSelection selection;
        private ParticlesResourceBinder.ParticlesReadBinderResult? bindReadResult;
        private ParticlesResourceBinder.ParticlesWriteBinderResult? bindWriteResult;

        public IParticleCountHandler CountHandler => particleCountHandler;

        public int StartReadSlot { get; private set; }

        public int StartWriteSlot { get; private set; }

        public ParticlesResourceBinder.ParticlesReadBinderResult? BindReadResult => bindReadResult;

        public ParticlesResourceBinder.ParticlesWriteBinderResult? BindWriteResult => bindWriteResult;

        public ParticleBehaviourContext(IParticleCountHandler particleCountHandler,
            ParticlesResourceBinder resourceBinder,
            int maxCount)
        {
            this.particleCountHandler = particleCountHandler;
            this.resourceBinder = resourceBinder;
            this.maxCount = maxCount;
        }

        public int MaxParticleCount => maxCount;

        /// <summary>
        /// Earlier bind results held in the fields are replaced here, not disposed; only
        /// DetachBindingRequirements disposes them, so pair each apply with a detach.
        /// </summary>
        public void ApplyBindingRequirements(Direct3D11GraphicsContext graphicsContext, BindingRequirements? requirements)
        {
            if (requirements.HasValue)
            {
                // Reads and writes are both bound from slot 0, so their slot ranges are counted
                // separately.
                bindReadResult = resourceBinder.BindForRead(graphicsContext, requirements.Value.ReadResources, 0);

                bindWriteResult = resourceBinder.BindForWrite(graphicsContext, requirements.Value.WriteResources, 0);

                // Start slots equal the number of bound resources: binding three read attributes
                // gives StartReadSlot 3, so the behaviour's first extra read resource goes in slot
                // 3.
                StartReadSlot = bindReadResult.Value.ResourceCount;
                StartWriteSlot = bindWriteResult.Value.ResourceCount;
            }
            else
            {
                // Without requirements nothing is bound and the behaviour's own resources start at
                // slot 0.
                StartReadSlot = 0;
                StartWriteSlot = 0;

                bindWriteResult = null;
                bindReadResult = null;
            }
        }

        public void DetachBindingRequirements()
        {
            if (bindReadResult.HasValue)
            {
                // Value gives a copy of the nullable struct, so Dispose runs on a local copy and
                // the field is cleared to null afterwards.
                var v = bindReadResult.Value;
                v.Dispose();
                bindReadResult = null;
            }

            if (bindWriteResult.HasValue)
            {
                var v = bindWriteResult.Value;
                v.Dispose();
                bindWriteResult = null;
            }

            // Slots are reset so a later behaviour without requirements does not offset its
            // resources by stale counts.
            StartReadSlot = 0;
            StartWriteSlot = 0;
        }

        public void AttachSelection(ParticleSelection selection)
        {
            this.selection = selection;
        }

        public void DetachSelection()
        {
            this.selection = null;
        }

        public ParticlesResourceBinder ResourceBinder => resourceBinder;

        /// <summary>
        /// True while AttachSelection has stored a selection and DetachSelection has not cleared
        /// it.
        /// </summary>
        public bool ApplyOnSelection => selection != null;

        public void DispatchAll(Direct3D11GraphicsContext graphicsContext)
        {
            if (selection != null)
            {
                // The selection's index and count views must be bound for the dispatch to read
                // them, and are unbound right after so the slots are free again.
                selection.AttachForRead(graphicsContext);
                // Uses the selection's own indirect argument buffer, so only selected particles
                // are processed.
                selection.DispatchAll(graphicsContext);
                selection.DetachForRead(graphicsContext);
            }
            else
            {
                particleCountHandler.DispatchAll(graphicsContext);
            }
        }

        public void DispatchEmitted(Direct3D11GraphicsContext graphicsContext)
        {
            particleCountHandler.DispatchEmitted(graphicsContext);
        }
    }
}
