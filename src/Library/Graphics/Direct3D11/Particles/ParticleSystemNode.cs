/*
 * Owns a GPU particle system and steps it once per evaluation with the emitters, behaviours,
 * selection behaviours, colliders and optional integrator collected from the graph. The
 * constructor creates four shader collections, which are shared with every particle system this
 * node builds and are released in Dispose. On each call This compares the incoming properties with
 * those the current system was built with and rebuilds the system if any of them differ. It then
 * applies an optional reset and steps the system if enabled. Finally it returns the system's
 * default reader stamped with a frame index and step size.
 */
using System;
using System.Collections.Generic;
using SharpDX.Mathematics.Interop;
using SharpDX.DXGI;
using SharpDX.Direct3D11;
using SeldaVik.Runtime.Attributes;
using System.Runtime.InteropServices;
using SharpDX;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Particles;
using SeldaVik.API;
using SeldaVik.Runtime;

namespace SeldaVik.Library.Graphics.Direct3D11.Particles
{
	[ServiceImporter]
	[ComVisible(false)]
	public class ParticleSystemNode : IDisposable
	{
		IFlareContext flareContext;
		Direct3D11GraphicsDevice graphicsDevice;

		/// <summary>
		/// Created lazily in This, and recreated whenever the structural properties change.
		/// </summary>
		ParticleSystem particleSystem;
		IntegratorShaders intergratorShaders;
		CounterShaders counterShaders;
		SelectionDispatchShaders selectionShaders;
		InitializerShaders initializerShaders;

		public ParticleSystemNode(
			IFlareContext flareContext,
			Direct3D11GraphicsDevice graphicsDevice)
		{
			this.flareContext = flareContext;
			this.graphicsDevice = graphicsDevice;

			intergratorShaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<IntegratorShaders>(
				SchaderCollectionStorage.Default);

			counterShaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<CounterShaders>(
				SchaderCollectionStorage.Default);

			selectionShaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<SelectionDispatchShaders>(
				SchaderCollectionStorage.Default);

			initializerShaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<InitializerShaders>(
				SchaderCollectionStorage.Default);
		}

		#region IDisposable Members

		public void Dispose()
		{
			// The particle system is disposed before the shader collections it was built with are
			// released.
			SeldaVik.Core.Utilities.SafeDispose(ref particleSystem);

			graphicsDevice.ShaderCollectionFactory.Release(intergratorShaders);
			graphicsDevice.ShaderCollectionFactory.Release(counterShaders);
			graphicsDevice.ShaderCollectionFactory.Release(selectionShaders);
			graphicsDevice.ShaderCollectionFactory.Release(initializerShaders);
		}

		#endregion IDisposable Members

		/// <summary>
		/// Used in place of a null properties input, so an unconnected input still yields a system
		/// built from default settings.
		/// </summary>
		ParticleSystemProperties defaultProperties = new ParticleSystemProperties();

		/// <summary>
		/// Substituted for the emitter list when enableEmitters is false, so Apply still runs
		/// behaviours and integration but emits nothing.
		/// </summary>
		IParticleEmitter[] emptyEmitter = { };

		/// <summary>
		/// Set to -1 on creation or reset and incremented after each enabled Apply, so the first
		/// step after a reset reports frame 0.
		/// </summary>
		int currentFrameIndex;

		[Metadata(
			"flt.library.graphics.direct3d11.particles.system",
			"ParticleSystem",
			"Direct3D11",
			SubCategory = "",
			Author = "daldetro",
			Help = ""
		)]
		[Operator(false)]
		public ParticleReader This(
			ParticleSystemProperties properties,
			[Default(true)]bool enabled,
			[DataCollector]IReadOnlyList<IParticleEmitter> emitters,
			[DataCollector]IReadOnlyList<IParticleBehaviour> behaviours,
			[DataCollector] IReadOnlyList<ParticleBehaviourWithSelection> selectionBehaviours,
			[DataCollector]IReadOnlyList<IParticleCollider> colliders,
			IParticleIntegrator customIntegrator,
			[Default(1f)] float speed,
			[Default(false)] bool FixedTimeStep,
			[Default(0.0166f)] float deltaTime,
			[Default(true)] bool integrate,
			[Default(true)] bool enableEmitters,
			[BoolBehaviour(BoolBehaviour.Bang)]bool reset,
			bool enableBehaviours = true
		)
		{
			if (properties == null)
				properties = defaultProperties;

			float delta;
			// The step is either the host's elapsed time or the fixed deltaTime, and is then
			// scaled by speed. For example, a fixed step of 0.0166 at speed 2 gives 0.0332.
			if (!FixedTimeStep)
			{
				delta = (float)(flareContext.Elapsed.TotalSeconds);
			}
			else
			{
				delta = deltaTime;
			}

			delta *= speed;

			if (particleSystem != null)
			{
				// Any difference in these eight settings forces a full rebuild, because they were
				// fixed when the system was created. Other property changes do not trigger a
				// rebuild.
				if (
					properties.Count != particleSystem.Properties.Count
					|| properties.Attributes != particleSystem.Properties.Attributes
					|| properties.GpuCounter != particleSystem.Properties.GpuCounter
					|| properties.EmitOnResetOnly != particleSystem.Properties.EmitOnResetOnly
					|| properties.StopEmitWhenFull != particleSystem.Properties.StopEmitWhenFull
					|| properties.SpatialStructure != particleSystem.Properties.SpatialStructure
					|| properties.EmitLast != particleSystem.Properties.EmitLast
					|| properties.MaxNeighbours != particleSystem.Properties.MaxNeighbours
					)
				{
					particleSystem.Dispose();
					particleSystem = null;
				}
			}


			if (particleSystem == null)
			{
				// The properties are cloned because ParticleSystemProp returns and mutates the
				// same instance on every call. Without the copy, the system's stored properties
				// would change along with the input, and the comparison above would never detect a
				// change.
				particleSystem = new ParticleSystem(
					graphicsDevice, properties.Clone(), counterShaders, intergratorShaders, selectionShaders, initializerShaders);

				// A new system is reset before its first Apply.
				particleSystem.Reset(graphicsDevice.GraphicsContext);

				currentFrameIndex = -1;
			}

			// A reset bang also applies to a system created in this same call, which is then
			// simply reset twice.
			if (reset)
			{
				particleSystem.Reset(graphicsDevice.GraphicsContext);

				currentFrameIndex = -1;
			}

			if (enabled)
			{
				if (!enableEmitters)
					emitters = emptyEmitter;

				particleSystem.Apply(
					graphicsDevice.GraphicsContext,
					emitters,
					behaviours,
					colliders,
					selectionBehaviours,
					customIntegrator,
					delta,
					integrate,
					enableBehaviours);

				currentFrameIndex++;
			}

			// These values are written even when disabled. The frame index then stays unchanged,
			// but LastStepSize still holds this call's computed delta although no step ran.
			particleSystem.DefaultReader.FrameIndex = currentFrameIndex;
			particleSystem.DefaultReader.LastStepSize = delta;

			return particleSystem.DefaultReader;
		}
	}
}
