/*
 * Owns a Flex solver together with GPU buffers derived from it, and advances the simulation once
 * per call. The first call, or the first call after reset, creates the solver and collider
 * container, runs the init actions to fill the shared environment host, and uploads that host to
 * the solver. Later calls reapply settings, planes and colliders, then run update actions and
 * render layers that write into the position and velocity buffers. Those buffers are pushed to the
 * solver before it steps. Every call that has particles reads the results back and outputs
 * positions, rigid transforms and optional neighbour buffers.
 */
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Maths;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Flex;
using SeldaVik.Graphics.Direct3D11.Flex.Interop;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using FlexLibrary = SeldaVik.Graphics.Direct3D11.Flex.FlexLibrary;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Library.Graphics.Direct3D11.Flex
{
    [ServiceImporter]
    [ComVisible(false)]
    public class FlexSolver : IDisposable
    {
        SeldaVik.Graphics.Direct3D11.Direct3D11GraphicsDevice graphicsDevice = null;
        SeldaVik.Graphics.Direct3D11.Flex.Solver solver = null;
        SeldaVik.Graphics.Direct3D11.Flex.CollisionObjectsHostContainer collisionObjectsContainer = null;
        Spread<Geometry> geometryData = new Spread<Geometry>();
        Spread<Matrix> geometryTransformData = new Spread<Matrix>();
        /// <summary>
        /// The environment host is created once with fixed capacities and lives as long as this
        /// object. Its contents are cleared only when a new solver is created.
        /// </summary>
        SeldaVik.Graphics.Direct3D11.Flex.FlexEnvironmentHost environmentHost = new SeldaVik.Graphics.Direct3D11.Flex.FlexEnvironmentHost(524288, 524288, 524288);
        SeldaVik.Graphics.Direct3D11.Flex.FlexEnvironmentD3D environmentD3d = null;
        /// <summary>
        /// The render layer context is reused every frame and retargeted to the current position
        /// and velocity buffers before the layers are rendered.
        /// </summary>
        SeldaVik.Graphics.Direct3D11.LayerRenderer.RenderLayerContext layerContext = null;

        public FlexSolver(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            this.layerContext = new RenderLayerContext(this.graphicsDevice, this.graphicsDevice.GraphicsContext);
        }

        [Metadata("flt.library.graphics.direct3d11.particles.flex.solver", "Solver", "Flex", SubCategory = "Direct3D11", Author = "daldetro", Help = "")]
        [Operator(false)]
        public StructuredBufferReadView This
        (
            Spread<RenderLayerItem> renderLayers
            , out Spread<Geometry> geometries
            , out Spread<Matrix> geometryTransforms
            , out int particleCount
            , out StructuredBufferReadView rigidPosition
            , out StructuredBufferReadView rigidOrientation
            , out StructuredBufferReadView neightbours
            , out StructuredBufferReadView neightboursCount
            , out StructuredBufferReadView neightboursApiToInt
            , out StructuredBufferReadView neightboursIntToApi
            , FlexLibrary flexLibrary
            , FlexSettings settings
            , [DataCollector]IReadOnlyList<Action<FlexEnvironmentHost>> initActions
            , [DataCollector]IReadOnlyList<Action<Solver, FlexEnvironmentHost>> updateActions
            , [DataCollector]IReadOnlyList<Plane> collisionPlanes
            , [DataCollector]IReadOnlyList<CollisionObject> colliders
            , [Default(0.16f)]float timeStep
            , int maxParticles = 65536
            , bool enableRestState = false
            , bool selfCollide = true
            , bool selfCollideFilter = true
            , bool enableFluid = false
            , bool useSmoothedPositions = false
            , bool enableAnisotropy = false
            , bool enableDensity = true
            , bool enableRigidTransforms = false
            , bool enableNeightbours = false
            , int subSteps = 2
            , [BoolBehaviour(SeldaVik.Runtime.BoolBehaviour.Bang)]bool reset = false
            , bool enabled = true
        )
        {
            // With no library loaded, nothing is created or stepped. All outputs are emptied or
            // nulled so downstream consumers see zero particles.
            if(flexLibrary == null)
            {
                particleCount = 0;
                this.geometryData.SliceCount = 0;
                this.geometryTransformData.SliceCount = 0;
                geometryTransforms = this.geometryTransformData;
                geometries = this.geometryData;
                rigidOrientation = null;
                rigidPosition = null;
                neightbours = null;
                neightboursIntToApi = null;
                neightboursApiToInt = null;
                neightboursCount = null;
                return null;
            }

            // Reset is a bang. Disposing the solver and its GPU environment makes the check below
            // rebuild both and rerun the init actions on this same call.
            if(reset == true)
            {
                Utilities.SafeDispose(ref this.solver);
                Utilities.SafeDispose(ref this.environmentD3d);
            }

            // Marks the call that built the solver, so the solver is not stepped on that call and
            // the state produced by the init actions is output unchanged.
            bool started = false;

            // Once the solver exists, the init actions are not run again until reset is banged,
            // even if they produced no particles.
            if (this.solver == null)
            {
                this.solver = new Solver(flexLibrary, maxParticles, 0, 96, 6, FeatureMode.Default);
                this.collisionObjectsContainer = new SeldaVik.Graphics.Direct3D11.Flex.CollisionObjectsHostContainer(flexLibrary, 32);
                // The host is cleared first so particles from a previous solver are not carried
                // into the new one.
                this.environmentHost.Reset();                        

                var envInitOptions = new FlexEnvironmentInitOptions()
                {
                    InitAllAsActive = true,
                    SelfCollide = selfCollide,
                    SelfCollideFilter = selfCollideFilter,
                    EnableRestState = enableRestState,
                    EnableFluid = enableFluid,
                };

                var envD3dOptions = new FlexEnvironmentD3DOptions()
                {
                    enableTextureCoordinates = true,
                    enableTriangleIndices = true,
                    EnableAnisotropy = enableAnisotropy,
                    EnableDensity = enableDensity,
                    EnableRigid = enableRigidTransforms,
                    EnableNeightbours =  enableNeightbours
                };

                // Init actions run in list order and append to the same host, so later actions
                // build on the particle count and group index left by earlier ones. Null entries
                // are skipped.
                if(initActions != null)
                {
                    foreach (var action in initActions)
                    {
                        if (action != null)
                            action(this.environmentHost);
                    }
                }

                // The solver receives data and the GPU environment is created only when the
                // actions produced at least one particle. Otherwise environmentD3d stays null, and
                // the zero-particle path at the end handles every later call.
                if (this.environmentHost.bufferHost.ParticleCount > 0)
                {
                    this.environmentHost.Apply(this.solver, envInitOptions);
                    this.environmentD3d = new FlexEnvironmentD3D(flexLibrary, this.solver, this.environmentHost, this.graphicsDevice, envD3dOptions);
                }

                if (this.environmentD3d != null)
                    this.environmentD3d.ReadPositionVelocity(this.solver);

                started = true;
            }

            // Every later use of environmentD3d is inside this branch, so it depends on the
            // particle count being positive only when the GPU environment was created.
            if (this.environmentHost.bufferHost.ParticleCount >0)
            {

                // SolverParameters is read into a local, modified by reference and written back,
                // because the settings change a copy rather than the solver's own value.
                var parameters = this.solver.SolverParameters;
                settings.Apply(ref parameters);
                this.solver.SolverParameters = parameters;

                this.solver.SetCollisionPlanes(collisionPlanes, false);

                // Colliders are cleared and re-added on every call, so the container always holds
                // exactly the colliders passed in this frame.
                this.collisionObjectsContainer.Clear();
                for (int i = 0; i < colliders.Count; i++)
                {
                    this.collisionObjectsContainer.AddCollisionObject(colliders[i]);
                }

                this.collisionObjectsContainer.SendToSolver(this.solver, true);
                
                // Called after settings, planes and colliders have all been set, so one update
                // covers every change made this frame.
                this.solver.UpdateParameters();
                
                if (enabled == true)
                {
                    // Skipped on the creation call, which means the first step happens on the next
                    // call.
                    if(!started)
                    {
                        if (updateActions != null)
                        {
                            foreach (var action in updateActions)
                            {
                                if (action != null)
                                    action(this.solver, this.environmentHost);
                            }
                        }

                        // The layers receive the position and velocity buffers as write targets.
                        // The custom dispatcher uses one thread group per 128 elements, rounded
                        // up, so 1000 particles give 8 groups.
                        layerContext.StructuredBufferWriteView = this.environmentD3d.PositionBuffer.d3dWriteView;
                        layerContext.StructuredBufferWriteView2 = this.environmentD3d.VelocityBuffer.d3dWriteView;
                        layerContext.CustomDispatcher = new Dispatcher(new Int3(MathUtils.iDivUp(this.environmentD3d.PositionBuffer.ElementCount, 128), 1, 1));
                        renderLayers.RenderAll(this.graphicsDevice.CommandEncoder, layerContext);

                        // Compute write slots 0 and 1 are unbound before the same buffers are
                        // written into the solver, so they are no longer attached for writing at
                        // that point.
                        this.graphicsDevice.GraphicsContext.ResourceBindings.DetachWriteViewCompute(0);
                        this.graphicsDevice.GraphicsContext.ResourceBindings.DetachWriteViewCompute(1);

                        this.environmentD3d.WritePositions(this.solver);
                        this.environmentD3d.WriteVelocities(this.solver);

                        // The order matters: update actions run, then GPU edits to positions and
                        // velocities are pushed to the solver, and only then does the solver step.
                        this.solver.Update(timeStep, subSteps);
                    }                    
                }

                // Read-back runs on every call with particles, including the creation call and
                // calls made while disabled, so outputs always reflect the solver's current state.
                particleCount = this.environmentHost.bufferHost.ParticleCount;
                this.environmentD3d.ReadData(this.solver, useSmoothedPositions);
                this.geometryData.AssignFrom(this.environmentD3d.geometries);
                this.environmentHost.rigidBodyHost.ReadPose(this.solver);

                if (this.environmentD3d.RigidPositionBuffer != null)
                {
                    // Each output is assigned the buffer of the same name.
                    rigidOrientation = this.environmentD3d.RigidOrientationBuffer.d3dReadView;
                    rigidPosition = this.environmentD3d.RigidPositionBuffer.d3dReadView;
                    this.geometryTransformData.SliceCount = this.environmentHost.rigidBodyHost.RigidCount;
                
                    // One quaternion and one Vector3 are read in turn for each rigid, in rigid
                    // order. Each transform is rotation times translation, so under SharpDX's
                    // row-vector convention the rotation is applied first and the result is then
                    // moved to the rigid's position.
                    var positions = environmentHost.rigidBodyHost.positionsBuffer.Map();
                    var orientations = environmentHost.rigidBodyHost.rotationsBuffer.Map();

                    for (int i = 0; i < environmentHost.rigidBodyHost.RigidCount; i++)
                    {
                        this.geometryTransformData[i] = Matrix.RotationQuaternion(orientations.Read<Quaternion>()) * Matrix.Translation(positions.Read<Vector3>());
                    }

                    geometryTransforms = this.geometryTransformData;
                    geometries = this.geometryData;
                }
                else
                {
                    // Without rigid buffers, the geometry and transform outputs are null. This
                    // differs from the empty spreads returned when there are no particles.
                    rigidOrientation = null;
                    rigidPosition = null;
                    geometryTransforms = null;
                    geometries = null;
                }

                // The four neighbour views are output together or not at all, depending on whether
                // the neighbour buffer exists.
                if (this.environmentD3d.NeighbourBuffer != null)
                {
                    neightbours = this.environmentD3d.NeighbourBuffer.ReadView;
                    neightboursIntToApi = this.environmentD3d.NeighbourIntToIdBuffer.ReadView;
                    neightboursApiToInt = this.environmentD3d.NeighbourIdToIntBuffer.ReadView;
                    neightboursCount = this.environmentD3d.NeighbourCountBuffer.ReadView;
                }
                else
                {
                    neightbours = null;
                    neightboursIntToApi = null;
                    neightboursApiToInt = null;
                    neightboursCount = null;
                }

                // This chooses the smoothed or raw position view, matching the flag passed to
                // ReadData above.
                if (useSmoothedPositions)
                    return this.environmentD3d.SmoothedPositionBuffer.ReadView;
                return this.environmentD3d.PositionBuffer.ReadView;
            }
            // This zero-particle path leaves the solver alive. A later call lands here again until
            // reset is banged.
            particleCount = 0;
            this.geometryData.SliceCount = 0;
            this.geometryTransformData.SliceCount = 0;
            geometryTransforms = this.geometryTransformData;
            geometries = this.geometryData;
            rigidOrientation = null;
            rigidPosition = null;
            neightbours = null;
            neightboursIntToApi = null;
            neightboursApiToInt = null;
            neightboursCount = null;

            return null;
        }

        #region IDisposable Members
        /// <summary>
        /// The solver and GPU environment are released first, then the collider container and the
        /// render layer context.
        /// </summary>
        public void Dispose()
        {
            Utilities.SafeDispose(ref this.solver);
            Utilities.SafeDispose(ref this.environmentD3d);
            Utilities.SafeDispose(ref this.collisionObjectsContainer);
            Utilities.SafeDispose(ref this.layerContext);
        }

        #endregion
    }
}
