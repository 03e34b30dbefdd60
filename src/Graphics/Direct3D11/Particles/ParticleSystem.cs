/*
 * Builds every particle context on one data store and one count handler, so emitters, behaviours,
 * selectors, colliders and the integrator all share the same buffers and counts. Apply is the
 * per-frame entry: it writes the delta time, resets the frame counters and the selection pool,
 * then runs emission before or after the simulation steps as EmitLast says. Reset clears the
 * counter and arms a pending emit for the EmitOnResetOnly mode. Dispose releases the collider
 * context, the selection pool, the delta-time buffer, the counter and the store.
 */
using System;
using System.Collections.Generic;
using SeldaVik.Core;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    /// <summary>
    /// Owns the particle buffers and counters, and runs one frame: emitters, behaviours by kind,
    /// behaviours on selections, then integration with the enabled colliders.
    /// </summary>
    public sealed class ParticleSystem : IDisposable
    {
        private readonly Direct3D11GraphicsDevice graphicsDevice;
        private readonly ParticleSystemProperties properties;
        private readonly InitializerShaders initializerShaders;

        private ParticleDataStore dataStore;
        private IParticleCountHandler countHandler;
        private ParticlesResourceBinder resourceBinder;
        private ParticleEmitterContext emitterContext;
        private ParticleBehaviourContext behaviourContext;
        private ParticleColliderContext colliderContext;
        private ParticleSelectorContext selectorContext;
        private ParticleSelectionPool selectionPool;
        private ParticleIntegrator defaultIntegrator;
        private DynamicConstantBuffer deltaTimeBuffer;
        private ParticleReader defaultReader;

        /// <summary>
        /// Enabled colliders are gathered into this one list, which is cleared and refilled on each
        /// integrating frame.
        /// </summary>
        private readonly List<IParticleCollider> enabledColliders = new List<IParticleCollider>();
        /// <summary>
        /// Reset sets this flag and every Apply clears it, so a reset-armed emit can fire on one
        /// frame at most.
        /// </summary>
        private bool emitPending;

        public ParticleSystem(Direct3D11GraphicsDevice graphicsDevice,
            ParticleSystemProperties properties,
            CounterShaders counterShaders,
            IntegratorShaders integratorShaders,
            SelectionDispatchShaders selectionShaders,
            InitializerShaders initializerShaders)
        {
            // Only the device and the properties are checked for null. The shader sets are stored
            // or passed on as given.
            if (graphicsDevice == null)
                throw new ArgumentNullException(nameof(graphicsDevice));
            if (properties == null)
                throw new ArgumentNullException(nameof(properties));

            this.graphicsDevice = graphicsDevice;
            this.properties = properties;
            this.initializerShaders = initializerShaders;

            dataStore = new ParticleDataStore(graphicsDevice, properties);
            // GpuCounter chooses GPU-side or CPU-side counting. Both managers take
            // properties.Count.
            countHandler = properties.GpuCounter
                ? new GpuParticleCountManager(graphicsDevice, counterShaders, properties.Count)
                : new CpuParticleCountManager(graphicsDevice, properties.Count);

            resourceBinder = new ParticlesResourceBinder(dataStore);
            emitterContext = new ParticleEmitterContext(countHandler, resourceBinder);
            behaviourContext = new ParticleBehaviourContext(countHandler, resourceBinder, properties.Count);
            colliderContext = new ParticleColliderContext(graphicsDevice, properties.Count, countHandler, resourceBinder);
            selectorContext = new ParticleSelectorContext(countHandler, resourceBinder);
            // Selections come from this factory, sized to properties.Count. The pool is reset at
            // the start of each Apply, so acquired selections are reused from frame to frame.
            selectionPool = new ParticleSelectionPool(() => new ParticleSelection(graphicsDevice, selectionShaders, properties.Count, true));

            deltaTimeBuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<float>();
            defaultIntegrator = new ParticleIntegrator(graphicsDevice, integratorShaders, colliderContext, deltaTimeBuffer);

            // The default reader reads the same store and counter, plus the collider context's
            // read view.
            defaultReader = new ParticleReader(properties, dataStore, countHandler, null, colliderContext.ReadView);
        }

        public ParticleSystemProperties Properties => properties;

        public ParticleReader DefaultReader => defaultReader;

        /// <summary>
        /// Empties the system. With EmitOnResetOnly the emitters run on the next frame only.
        /// </summary>
        public void Reset(Direct3D11GraphicsContext graphicsContext)
        {
            // Only the counter is reset. The particle attribute buffers keep their old contents.
            countHandler.ResetCounter(graphicsContext);
            emitPending = true;
        }

        public void Apply(Direct3D11GraphicsContext graphicsContext,
            IReadOnlyList<IParticleEmitter> emitters,
            IReadOnlyList<IParticleBehaviour> behaviours,
            IReadOnlyList<IParticleCollider> colliders,
            IReadOnlyList<ParticleBehaviourWithSelection> selectionBehaviours,
            IParticleIntegrator customIntegrator,
            float deltaTime,
            bool integrate,
            bool enableBehaviours)
        {
            // The delta time is written first because the default integrator reads
            // deltaTimeBuffer.
            graphicsContext.WriteConstantBuffer(deltaTimeBuffer, deltaTime);
            countHandler.ResetFrame(graphicsContext);
            countHandler.Attach(graphicsContext);
            selectionPool.Reset();
            selectorContext.HasSelection = false;

            // Emission runs when emitters are not limited to resets, or when a reset is pending,
            // unless StopEmitWhenFull is set and the counter is full. So with EmitOnResetOnly a
            // reset on a full system with StopEmitWhenFull produces no emit at all, because the
            // pending flag is still cleared.
            bool emit = (!properties.EmitOnResetOnly || emitPending) && !(properties.StopEmitWhenFull && countHandler.IsFull);
            emitPending = false;

            // Without EmitLast, particles emitted now go through this frame's behaviours and
            // integration.
            if (emit && !properties.EmitLast)
                Emit(graphicsContext, emitters, deltaTime);

            // Behaviour stages run in a fixed order: post-emit initializers, force fields,
            // selection-based behaviours, then pre-integrate behaviours.
            if (enableBehaviours)
            {
                ApplyBehaviours(behaviours, ParticleBehaviourKind.PostEmitInitializer);
                ApplyBehaviours(behaviours, ParticleBehaviourKind.ForceField);
                ApplySelectionBehaviours(graphicsContext, selectionBehaviours);
                ApplyBehaviours(behaviours, ParticleBehaviourKind.PreIntegrate);
            }

            // Null and disabled colliders are dropped. A custom integrator, when given, replaces
            // the default one and receives the same behaviour context and colliders.
            if (integrate)
            {
                enabledColliders.Clear();
                if (colliders != null)
                {
                    for (int i = 0; i < colliders.Count; i++)
                    {
                        if (colliders[i] != null && colliders[i].Enabled)
                            enabledColliders.Add(colliders[i]);
                    }
                }

                (customIntegrator ?? defaultIntegrator).Integrate(graphicsContext, behaviourContext, enabledColliders, deltaTime);
            }

            if (enableBehaviours)
                ApplyBehaviours(behaviours, ParticleBehaviourKind.PostIntegrate);

            // With EmitLast, new particles appear after integration and PostIntegrate, so they are
            // first simulated on the next frame.
            if (emit && properties.EmitLast)
                Emit(graphicsContext, emitters, deltaTime);
        }

        /// <summary>
        /// Runs the emitters, then resets age, size and collision data of this frame's new
        /// particles, which no emitter writes.
        /// </summary>
        private void Emit(Direct3D11GraphicsContext graphicsContext, IReadOnlyList<IParticleEmitter> emitters, float deltaTime)
        {
            // A null or empty emitter list returns before the initializers run, so no age, size or
            // collision reset happens either.
            if (emitters == null || emitters.Count == 0)
                return;

            emitterContext.DeltaTime = deltaTime;

            graphicsDevice.CommandEncoder.PushGroupNameOnly("Emitters");
            for (int i = 0; i < emitters.Count; i++)
            {
                if (emitters[i] == null)
                    continue;

                // Each emitter becomes one queued command. The cast requires the count handler to
                // also implement IParticleEmitterResultHandler, or it throws InvalidCastException.
                var command = new EmitterRenderCommand()
                {
                    Context = emitterContext,
                    Emitter = emitters[i],
                    ResultHandler = (IParticleEmitterResultHandler)countHandler
                };
                graphicsDevice.CommandEncoder.PushBaseCommand(command);
            }
            graphicsDevice.CommandEncoder.PopGroup();

            // The counter is attached again before the initializers, whose dispatches cover only
            // the emitted range.
            countHandler.Attach(graphicsContext);
            InitializeEmitted(graphicsContext, ParticleAttribute.Age, initializerShaders.ResetAge());
            InitializeEmitted(graphicsContext, ParticleAttribute.Size, initializerShaders.ResetSize());
            InitializeEmitted(graphicsContext, ParticleAttribute.CollisionData, initializerShaders.ResetCollisionData());
        }

        private void InitializeEmitted(Direct3D11GraphicsContext graphicsContext, ParticleAttribute attribute, ComputeShaderResource shader)
        {
            // Attributes that the store does not hold are skipped, so the matching initializer
            // never runs.
            if (!dataStore.HasAttribute(attribute))
                return;

            graphicsContext.SetComputeState(shader);
            // The attribute is bound for writing at slot 0 only for the dispatch over the emitted
            // particles.
            var bind = resourceBinder.BindForWrite(graphicsContext, attribute, 0);
            countHandler.DispatchEmitted(graphicsContext);
            bind.Dispose();
        }

        private void ApplyBehaviours(IReadOnlyList<IParticleBehaviour> behaviours, ParticleBehaviourKind kind)
        {
            if (behaviours == null)
                return;

            for (int i = 0; i < behaviours.Count; i++)
            {
                var behaviour = behaviours[i];
                if (behaviour == null || !behaviour.Enabled || behaviour.Kind != kind)
                    continue;

                ApplyBehaviour(behaviour);
            }
        }

        private void ApplyBehaviour(IParticleBehaviour behaviour)
        {
            var requirements = behaviour.BindingRequirements;
            // Binding requirements are applied only when present and marked AutoAttach. They are
            // applied before the command is queued and detached after, around that one push.
            bool autoAttach = requirements.HasValue && requirements.Value.AutoAttach;

            if (autoAttach)
                behaviourContext.ApplyBindingRequirements(graphicsDevice.GraphicsContext, requirements);

            graphicsDevice.CommandEncoder.PushBaseCommand(new BehaviourDirectRenderCommand() { Context = behaviourContext, Behaviour = behaviour });

            if (autoAttach)
                behaviourContext.DetachBindingRequirements();
        }

        /// <summary>
        /// Each selector writes the indices it picks into a pooled selection; its behaviours then
        /// dispatch over that selection only.
        /// </summary>
        private void ApplySelectionBehaviours(Direct3D11GraphicsContext graphicsContext, IReadOnlyList<ParticleBehaviourWithSelection> selectionBehaviours)
        {
            // A null list skips the stage. Items with no selector, a disabled selector or no
            // behaviours are skipped one by one.
            if (selectionBehaviours == null)
                return;

            for (int i = 0; i < selectionBehaviours.Count; i++)
            {
                var item = selectionBehaviours[i];
                if (item == null || item.Selection == null || !item.Selection.Enabled || item.Behaviours == null)
                    continue;

                // Each enabled selector gets its own pooled selection, attached for writing while
                // the selector's command is queued.
                var selection = selectionPool.AcquireSelection();
                selection.AttachForWrite(graphicsContext);

                var requirements = item.Selection.BindingRequirements;
                // With AutoAttach the command also carries the resource binder; otherwise the
                // selector gets only the selector context.
                if (requirements.HasValue && requirements.Value.AutoAttach)
                {
                    graphicsDevice.CommandEncoder.PushBaseCommand(new SelectionAutoAttachRenderCommand()
                    {
                        Context = selectorContext,
                        Selector = item.Selection,
                        ResourceBinder = resourceBinder
                    });
                }
                else
                {
                    graphicsDevice.CommandEncoder.PushBaseCommand(new SelectionDirectRenderCommand() { Context = selectorContext, Selector = item.Selection });
                }

                // After writing, the selection is detached, its data is updated and HasSelection
                // is set.
                selection.DetahForWrite(graphicsContext);
                selection.UpdateSelectionData(graphicsContext);
                selectorContext.HasSelection = true;

                // The behaviours of this item dispatch over the selection only. Detaching it
                // afterwards returns later stages, such as PreIntegrate, to all particles.
                behaviourContext.AttachSelection(selection);
                for (int j = 0; j < item.Behaviours.Count; j++)
                {
                    var behaviour = item.Behaviours[j];
                    if (behaviour != null && behaviour.Enabled)
                        ApplyBehaviour(behaviour);
                }
                behaviourContext.DetachSelection();
            }
        }

        public void Dispose()
        {
            // Only these five are released here. The resource binder, the contexts other than the
            // collider one, the integrator and the reader are not disposed by this method.
            Utilities.SafeDispose(ref colliderContext);
            Utilities.SafeDispose(ref selectionPool);
            Utilities.SafeDispose(ref deltaTimeBuffer);
            Utilities.SafeDispose(ref countHandler);
            Utilities.SafeDispose(ref dataStore);
        }
    }
}
