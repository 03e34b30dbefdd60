/*
 * Advances a particle system one step on a FLEX solver. This() gathers the settings into
 * FlexParams p, stores the colliders, planes and pre-solve actions, and returns the integrator
 * itself. Integrate creates the solver on its first run and rewrites particle phases when a reset
 * is pending. It then pushes the parameters, planes and colliders, runs the pre-solve actions, and
 * applies the accumulated forces on the GPU. Next it packs positions and mass for the solver,
 * steps the simulation, and writes positions and velocities back to the particle attributes.
 * Optional outputs are copied only when their flag is set and their attribute exists.
 */
using System;
using System.Collections.Generic;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Flex;
using SeldaVik.Graphics.Direct3D11.Flex.Interop;
using SeldaVik.Graphics.Direct3D11.Particles;
using SeldaVik.Runtime.Attributes;
using SharpDX.Direct3D11;
using SharpDX;
using FlexLibrary = SeldaVik.Graphics.Direct3D11.Flex.FlexLibrary;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Library.Graphics.Direct3D11.Flex
{
	/// <summary>
	/// This() writes the settings fields and Integrate reads them. The solver, collisionObjects and
	/// resetPhase persist across frames.
	/// </summary>
	[ServiceImporter]
	[System.Runtime.InteropServices.ComVisible(false)]
	public class FlexParticleIntegrator : IDisposable, IParticleIntegrator
	{
		private Direct3D11GraphicsDevice graphicsDevice;

		private FlexLibrary flexLibrary;
		private Solver solver;
		private CollisionObjectsHostContainer collisionObjects;
		private FlexParticlesSystemInterop interop;

		private ParticleInteractionMode interactionMode;

		private IntegratorShaders integratorShaders;

		private IReadOnlyList<Plane> collisionPlanes;
		private IReadOnlyList<CollisionObject> customColliders;
		private IReadOnlyList<Action<SeldaVik.Graphics.Direct3D11.Flex.Solver, SeldaVik.Graphics.Direct3D11.Particles.ParticleBehaviourContext>> preintegrateSolverActions;

		/// <summary>
		/// Holds every solver parameter. This sets numIterations first and then lets each settings
		/// object write into the struct by reference. Integrate pushes the whole struct to the
		/// solver on every frame.
		/// </summary>
		private FlexParams p;
		private int subSteps;
		private bool smoothPositions;
		private bool extractAniso;
		private bool extractDensity;
		private bool extractNeighbours;

        /// <summary>
        /// Packs a phase value: the group goes in bits 0-19, the particle flags in bits 20-23 and
        /// the shape channels in bits 24-30. Flags are masked, not shifted, so they must already
        /// sit in bits 20-23. Any bits outside the three masks, including bit 31, are dropped.
        /// </summary>
        private int NvFlexMakePhaseWithChannels(int group, int particleFlags, int shapeChannels)
        {
            return (group & 0x000fffff) | (particleFlags & 0x00f00000) | (shapeChannels & 0x7f000000);
        }

		/// <summary>
		/// Starts true, and is set again whenever a solver is created, so the particle phases are
		/// always written before the first solve.
		/// </summary>
		private bool resetPhase = true;

        /// <summary>
        /// The interop helper and the integrator shader collection live as long as this object.
        /// Dispose releases them.
        /// </summary>
        public FlexParticleIntegrator(Direct3D11GraphicsDevice graphicsDevice)
		{
			this.graphicsDevice = graphicsDevice;

			interop = new FlexParticlesSystemInterop(this.graphicsDevice);

			integratorShaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<SeldaVik.Graphics.Direct3D11.Particles.IntegratorShaders>(Core.Graphics.SchaderCollectionStorage.Default);

		}

		[Metadata("flt.library.graphics.direct3d11.particles.flex.integrator", "Integrator", "Flex", SubCategory = "Direct3D11", Author = "daldetro", Help = "")]
		[Operator(false)]
		public IParticleIntegrator This(FlexLibrary flexLibrary,
			[DataCollector] IReadOnlyList<Plane> collisionPlanes,
			[DataCollector] IReadOnlyList<CollisionObject> colliders,
			[DataCollector] IReadOnlyList<Action<SeldaVik.Graphics.Direct3D11.Flex.Solver, SeldaVik.Graphics.Direct3D11.Particles.ParticleBehaviourContext>> preintegrateSolverActions,
			ClothSimulationSettings clothSettings,
			FluidSimulationSettings fluidSettings,
			SimulationSettings simulationSettings,
			FluidRenderSettings fluidRenderSettings,
			DiffuseSimulationSettings diffuseSettings,
			ParticleInteractionMode interactionMode = ParticleInteractionMode.Solid,
			int iterationCount = 4,
			int subSteps = 2,
			bool smoothPositions = false,
			bool extractAniso = false,
			bool extractDensity = false,
			bool extractNeighbours = false,
			[BoolBehaviour(SeldaVik.Runtime.BoolBehaviour.Bang)] bool resetPhase = false)
		{
			this.flexLibrary = flexLibrary;
			p.numIterations = iterationCount;
			this.smoothPositions = smoothPositions;
			this.extractAniso = extractAniso;
			this.extractDensity = extractDensity;
			this.extractNeighbours = extractNeighbours;

			simulationSettings.Apply(ref p);
			clothSettings.Apply(ref p);
			fluidSettings.Apply(ref p);
			fluidRenderSettings.Apply(ref p);
			diffuseSettings.Apply(ref p);

			customColliders = colliders;
			this.collisionPlanes = collisionPlanes;
			this.preintegrateSolverActions = preintegrateSolverActions;
			this.interactionMode = interactionMode;
			this.subSteps = subSteps;

			// The bang only raises the flag. The flag stays set until the next Integrate applies
			// the phase and clears it, so a later This call with resetPhase false does not cancel
			// a pending reset.
			if (resetPhase)
			{
				this.resetPhase = true;
			}

			return this;
		}


		public void Integrate(Direct3D11GraphicsContext graphicsContext, ParticleBehaviourContext behaviourContext, List<IParticleCollider> enabledColliders, float deltaTime)
		{
			// The step is skipped, and the particles are left untouched, until This has supplied a
			// library.
			if (flexLibrary == null)
			{
				return;
			}

			// The solver and the collision container are created once and then reused. The solver
			// is sized by the MaxParticleCount seen on this first call. The value 96 is the
			// per-particle neighbour capacity that the neighbour extraction below relies on.
			if (solver == null)
			{
				// Create a new FLEX solver (one solver per pass is required for CUDA, however D3D interop should accept multiple simultaneous solvers)
				solver = new Solver(flexLibrary, behaviourContext.MaxParticleCount, 0, 96, 6, FeatureMode.Default);

				// The container is created with 20 as its size argument. It is cleared and
				// refilled on every frame.
				collisionObjects = new CollisionObjectsHostContainer(flexLibrary, 20);

				resetPhase = true;
			}

			// Reset the phase of this emitter
			FlexPhase flexPhase;

			if (resetPhase)
			{
				// Solid gives SelfCollide, and Fluid gives SelfCollide plus Fluid. Any other mode
				// leaves the phase at None.
				flexPhase = FlexPhase.None;
				if (interactionMode == ParticleInteractionMode.Solid)
				{
					//Resets the particle interaction mode to 'Particle' interaction mode for this emitter
					flexPhase |= FlexPhase.SelfCollide;
				}
				else if (interactionMode == ParticleInteractionMode.Fluid)
				{
					flexPhase |= FlexPhase.SelfCollide;
					flexPhase |= FlexPhase.Fluid;
				}

				int flexGroup = 0;
				// Group 0 with the mask 0x7f000000 puts every particle in one group with all seven
				// shape channel bits set.
				int phase = NvFlexMakePhaseWithChannels(flexGroup, (int)flexPhase, 0x7f000000);

				// The phase is written for MaxParticleCount particles, not just the active ones,
				// so particles emitted later already carry it.
				solver.SetPhase(phase, behaviourContext.MaxParticleCount);

				this.resetPhase = false;
			}

			// Set the collision plane parameters in FLEX for this emitter
			solver.SolverParameters = p;


			// The planes are sent every frame, after p is assigned and before UpdateParameters, so
			// that one update covers both.
			solver.SetCollisionPlanes(collisionPlanes, false);

			solver.UpdateParameters();


			// Build a collection of collision geometry for FLEX
			collisionObjects.Clear();

			// The container is cleared and refilled each frame, so colliders removed from the
			// input list also disappear from the solver on the next step.
			for (int i = 0; i < customColliders.Count; i++)
			{
				collisionObjects.AddCollisionObject(customColliders[i]);
			}

			collisionObjects.SendToSolver(solver, true);

			// Set the number of active particles in this FLEX solver
			solver.SetActiveCount((int)behaviourContext.CountHandler.GetEmitData(graphicsDevice.GraphicsContext).EmitCount);

			// Lock a set of FLEX buffers and copy the particle data across

			ResourcePoolEntry<ReadWriteStructuredBuffer, WriteableStructuredBufferDesc> posMassTempEntry = graphicsDevice.ResourceCache.LockWriteableStructuredBuffer(
				new WriteableStructuredBufferDesc
				{
					ElementCount = behaviourContext.MaxParticleCount,
					ElementSize = 16,
					WriteViewOption = StructuredBufferWriteViewOption.Default
				});

			// posMassTemp holds 16 bytes per particle for the packed position and mass values.
			// This buffer holds one 4-byte active index per particle. Both come from the resource
			// cache and are unlocked before the method returns.
			ResourcePoolEntry<ReadWriteStructuredBuffer, WriteableStructuredBufferDesc> activeIndicesEntry = graphicsDevice.ResourceCache.LockWriteableStructuredBuffer(
				new WriteableStructuredBufferDesc
				{
					ElementCount = behaviourContext.MaxParticleCount,
					ElementSize = 4,
					WriteViewOption = StructuredBufferWriteViewOption.Default
				});



			// The two temporary buffers are wrapped for the solver. The Velocity attribute buffer
			// is wrapped directly with a 12-byte stride, so the solver reads and writes velocities
			// in place without a copy.
			FlexDirect3DBuffer flexParticlesBuffer = FlexDirect3DBuffer.FromRawBuffer(flexLibrary, posMassTempEntry.Resource.ReadView.ParentBuffer, behaviourContext.MaxParticleCount, 16);
			FlexDirect3DBuffer flexActiveIndices = FlexDirect3DBuffer.FromRawBuffer(flexLibrary, activeIndicesEntry.Resource.ReadView.ParentBuffer, behaviourContext.MaxParticleCount, 4);
			FlexDirect3DBuffer flexVelocities = FlexDirect3DBuffer.FromRawBuffer(flexLibrary, behaviourContext.ResourceBinder.DataStore.GetReadView(ParticleAttribute.Velocity).ParentBuffer, behaviourContext.MaxParticleCount, 12);
			
			// Copy particle data to FLEX
			Direct3D11GraphicsContext g = graphicsDevice.GraphicsContext;

			// Pre-solve actions, such as the spring builders, run before forces are applied and
			// before the particles are copied. They therefore see the positions from before this
			// step.
			for (int i = 0; i < preintegrateSolverActions.Count; i++)
			{
				preintegrateSolverActions[i](solver, behaviourContext);
			}

			//Write the forces that have been accumulated into an acceleration buffer
			Applyforces(g, behaviourContext);

			// Fills posMassTemp and the active index buffer from the particle attributes. This
			// runs after the forces have updated the velocities, so the solver starts from current
			// data.
			interop.CopyParticlesToFlex(behaviourContext, posMassTempEntry.Resource, activeIndicesEntry.Resource);

			// The solver takes the packed positions, the active indices and the velocities. The
			// active count was set earlier from the emit count.
			solver.SetParticles(flexParticlesBuffer, behaviourContext.MaxParticleCount);
			solver.SetActiveIndices(flexActiveIndices, behaviourContext.MaxParticleCount);
			solver.SetVelocities(flexVelocities, behaviourContext.MaxParticleCount);

			// Update the FLEX simulation for this emitter
			solver.Update(deltaTime, subSteps);

			// Read the update particle data from FLEX
			solver.GetParticles(flexParticlesBuffer, behaviourContext.MaxParticleCount);
			// Velocities come back straight into the attribute buffer. Positions land in
			// posMassTemp, so ExtractPosition must write them to the Position attribute.
			solver.GetVelocities(flexVelocities, behaviourContext.MaxParticleCount);

			interop.ExtractPosition(behaviourContext, posMassTempEntry.Resource);

			// Release the FLEX manual buffers
			flexActiveIndices.Dispose();
			// The active index and velocity wrappers are not needed after the readback, so they
			// and the index buffer are released here. posMassTemp and its wrapper stay until the
			// end of the method.
			flexVelocities.Dispose();
			
			activeIndicesEntry.Unlock();

			// Each optional output runs only when its flag is on and the data store has the
			// matching attribute. Otherwise the output is skipped without notice.
			if (smoothPositions)
			{
				if (behaviourContext.ResourceBinder.DataStore.HasAttribute(ParticleAttribute.Flex_Smooth_Position))
				{
					// Smoothed positions use a 16-byte stride and are written straight into the
					// attribute buffer.
					FlexDirect3DBuffer flexSmoothParticlesBuffer = FlexDirect3DBuffer.FromRawBuffer(flexLibrary, behaviourContext.ResourceBinder.DataStore.GetReadView(ParticleAttribute.Flex_Smooth_Position).ParentBuffer, behaviourContext.MaxParticleCount, 16);

					solver.GetSmoothParticles(flexSmoothParticlesBuffer, behaviourContext.MaxParticleCount);
					flexSmoothParticlesBuffer.Dispose();
				}
			}
				
			if (extractDensity)
			{
				if (behaviourContext.ResourceBinder.DataStore.HasAttribute(ParticleAttribute.Flex_Density))
				{
					FlexDirect3DBuffer flexDensityBuffer = FlexDirect3DBuffer.FromRawBuffer(flexLibrary, behaviourContext.ResourceBinder.DataStore.GetReadView(ParticleAttribute.Flex_Density).ParentBuffer, behaviourContext.MaxParticleCount, 4);

					solver.GetDensities(flexDensityBuffer, behaviourContext.MaxParticleCount);
					flexDensityBuffer.Dispose();
				}
			}
			
			if (extractAniso)
			{
				// The presence check covers Flex_Aniso1 only. The three anisotropy buffers are
				// then used together, each with a 16-byte stride.
				if (behaviourContext.ResourceBinder.DataStore.HasAttribute(ParticleAttribute.Flex_Aniso1))
				{
					FlexDirect3DBuffer flexAnisotropy1Buffer = FlexDirect3DBuffer.FromRawBuffer(flexLibrary, behaviourContext.ResourceBinder.DataStore.GetReadView(ParticleAttribute.Flex_Aniso1).ParentBuffer, behaviourContext.MaxParticleCount, 16);
					FlexDirect3DBuffer flexAnisotropy2Buffer = FlexDirect3DBuffer.FromRawBuffer(flexLibrary, behaviourContext.ResourceBinder.DataStore.GetReadView(ParticleAttribute.Flex_Aniso2).ParentBuffer, behaviourContext.MaxParticleCount, 16);
					FlexDirect3DBuffer flexAnisotropy3Buffer = FlexDirect3DBuffer.FromRawBuffer(flexLibrary, behaviourContext.ResourceBinder.DataStore.GetReadView(ParticleAttribute.Flex_Aniso3).ParentBuffer, behaviourContext.MaxParticleCount, 16);

					solver.GetAnisotropy(flexAnisotropy1Buffer, flexAnisotropy2Buffer, flexAnisotropy3Buffer);

					flexAnisotropy1Buffer.Dispose();
					flexAnisotropy2Buffer.Dispose();
					flexAnisotropy3Buffer.Dispose();
				}
			}
				
			if (extractNeighbours)
			{
				if (behaviourContext.ResourceBinder.DataStore.HasAttribute(ParticleAttribute.Flex_Neighbour))
				{
					// The solver writes the neighbour lists, the per-particle counts and two
					// 4-byte index tables directly into the attribute buffers.
					FlexDirect3DBuffer flexNeighbourBuffer = FlexDirect3DBuffer.FromRawBuffer(flexLibrary, behaviourContext.ResourceBinder.DataStore.GetReadView(ParticleAttribute.Flex_Neighbour).ParentBuffer, behaviourContext.MaxParticleCount * 96, 4);
					// The neighbour buffer is sized MaxParticleCount * 96. This matches the 96 passed
					// when the solver is constructed.
					FlexDirect3DBuffer flexNeighbourCountBuffer = FlexDirect3DBuffer.FromRawBuffer(flexLibrary, behaviourContext.ResourceBinder.DataStore.GetReadView(ParticleAttribute.Flex_Neighbour_Count).ParentBuffer, behaviourContext.MaxParticleCount, 4);
					FlexDirect3DBuffer flexNeighbourToApiBuffer = FlexDirect3DBuffer.FromRawBuffer(flexLibrary, behaviourContext.ResourceBinder.DataStore.GetReadView(ParticleAttribute.Flex_Neighbour_Api_To_Int).ParentBuffer, behaviourContext.MaxParticleCount, 4);
					FlexDirect3DBuffer flexNeighbourIntToApiBuffer = FlexDirect3DBuffer.FromRawBuffer(flexLibrary, behaviourContext.ResourceBinder.DataStore.GetReadView(ParticleAttribute.Flex_Neighbour_Int_To_Api).ParentBuffer, behaviourContext.MaxParticleCount, 4);

					solver.GetNeighbors(flexNeighbourBuffer, flexNeighbourCountBuffer, flexNeighbourToApiBuffer, flexNeighbourIntToApiBuffer);

					flexNeighbourBuffer.Dispose();
					flexNeighbourCountBuffer.Dispose();
					flexNeighbourToApiBuffer.Dispose();
					flexNeighbourIntToApiBuffer.Dispose();
				}
			}

			// posMassTemp goes back to the resource cache only after every readback has finished.
			// Its solver wrapper is released afterwards.
			posMassTempEntry.Unlock();
			flexParticlesBuffer.Dispose();
		}


		/// <summary>
		/// Binds Velocity and Force for writing, and binds Mass for reading when it is present. It
		/// then dispatches the ApplyForces variant that matches hasMass over all particles. Without
		/// Mass, the read binding gets an empty attribute set.
		/// </summary>
		private void Applyforces(Direct3D11GraphicsContext graphicsContext, ParticleBehaviourContext behaviourContext)
		{
			ParticleAttribute preAttributes = ParticleAttribute.None;

			bool hasMass = behaviourContext.ResourceBinder.HasAttribute(ParticleAttribute.Mass);

			if (hasMass)
			{
				preAttributes |= ParticleAttribute.Mass;
			}

			var res = behaviourContext.ResourceBinder.BindForWrite(graphicsContext, ParticleAttribute.Velocity | ParticleAttribute.Force, 0);
			var res2 = behaviourContext.ResourceBinder.BindForRead(graphicsContext, preAttributes, 0);

			graphicsContext.SetComputeState(integratorShaders.ApplyForces(hasMass));

			behaviourContext.DispatchAll(graphicsContext);

			// Both binding scopes stay open until the dispatch has been issued.
			res.Dispose();
			res2.Dispose();
		}

		/// <summary>
		/// Releases the shader collections, the solver and the collision container.
		/// </summary>
		public void Dispose()
		{
			graphicsDevice.ShaderCollectionFactory.Release(integratorShaders);

			Utilities.SafeDispose(ref collisionObjects);
			Utilities.SafeDispose(ref solver);
			Utilities.SafeDispose(ref interop);
		}


	}
}
