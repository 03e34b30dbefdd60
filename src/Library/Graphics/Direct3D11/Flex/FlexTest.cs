/*
 * Simulates a set of spring-grid cloths, one grid per input point, and returns a read view of the
 * particle positions. The solver, collider container and D3D environment are built on the first
 * call with a library, and again after a reset. Each call rewrites the solver parameters, re-sends
 * collision planes and colliders, steps when enabled, and reads positions back into D3D buffers.
 * Those buffers supply the returned view and the geometry and texture-coordinate outputs.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using SeldaVik.Core;
using SeldaVik.Graphics.Direct3D11.Flex;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Flex.Interop;
using SeldaVik.Graphics;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Core.Collections;
using Buffer = SharpDX.Direct3D11.Buffer;
using SeldaVik.Core.Attributes;
using FlexLibrary = SeldaVik.Graphics.Direct3D11.Flex.FlexLibrary;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Library.Graphics.Direct3D11.Flex
{
    /// <summary>
    /// The solver state persists in the fields across calls; they stay null until a call with a
    /// non-null library.
    /// </summary>
    [ServiceImporter, System.Runtime.InteropServices.ComVisible(false)]
    public class FlexTest : IDisposable
    {
        /// <summary>
        /// The device is stored for building the D3D environment later.
        /// </summary>
        public FlexTest(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
        }



         [Metadata("flt.library.graphics.direct3d11.particles.flex.test", "Test", "Flex", SubCategory = "Direct3D11", Author = "daldetro", Help = "")]
        [Operator(false)]
        public SeldaVik.Graphics.Direct3D11.StructuredBufferReadView This(
            FlexLibrary flexLibrary,
            [Default(new[] { 0.0f, -9.8f, 0 })] Vector3 gravity,
            Spread<Vector3> initial,
            Spread<Vector3> velocity,
            ClothSimulationSettings clothSettings,
            [DataCollector]IReadOnlyList<Plane> collisionPlanes,
            [DataCollector]IReadOnlyList<CollisionObject> colliders,
            [Default(0.16f)] float timeStep,
            bool reset,
            out SeldaVik.Graphics.Direct3D11.Geometry geom,
            out SeldaVik.Graphics.Direct3D11.StructuredBufferReadView texCoords,
            int maxCount = 64 * 1024,
            float radius = 0.2f,
            bool enabled = true
            )
        {

            // With no library every output is null and existing state is kept.
            if (flexLibrary == null)
            {
                geom = null;
                texCoords = null;
                return null;

            }


            // The solver and D3D environment are disposed so the block below rebuilds them. The
            // collider container is not disposed here; it is replaced during the rebuild.
            if (reset)
            {
                Utilities.SafeDispose(ref solver);
                Utilities.SafeDispose(ref environmentD3d);

            }
            
            // The host is cleared before generating so a rebuild starts from an empty particle
            // set.
            if (solver == null)
            {
                solver = new Solver(flexLibrary, maxCount, 0, 96, 6, FeatureMode.Default);
                collisionObjectsContainer = new CollisionObjectsHostContainer(flexLibrary, 32);

                environmentHost.Reset();
                
                // Each point of initial seeds its own grid with fixed 6 by 6 counts, the radius
                // input and velocity[i]. For example, 3 points give 3 separate grids.
                for (int i= 0;  i < initial.SliceCount; i++)
                {
                    Generators.CreateSpringGrid(
                        environmentHost,
                        initial[i],
                        6,
                        6,
                        radius,
                        0,
                        0.9f,
                        0.8f,
                        0.5f,
                        velocity[i],
                        1.0f
                        );
                    
                }
                // Loads the grids into the solver with every particle active and self collision
                // filtered.
                environmentHost.Apply(solver, new FlexEnvironmentInitOptions { InitAllAsActive = true, SelfCollide = true, SelfCollideFilter = true });
                // Created after Apply from the filled host. Texture coordinates and triangle
                // indices are enabled for the texCoords and geom outputs.
                environmentD3d = new FlexEnvironmentD3D(flexLibrary, solver, environmentHost, graphicsDevice,new FlexEnvironmentD3DOptions {enableTextureCoordinates = true,enableTriangleIndices = true });
            }


            // The parameter block is edited and only takes effect when written back below.
            var flexParams = solver.SolverParameters;
            var size = Marshal.SizeOf(flexParams);
            flexParams.numIterations = 4;
            flexParams.gravity = gravity;

            // Radius is scaled by 1.05, so the default 0.2 becomes 0.21.
            flexParams.radius = radius * 1.05f;
            flexParams.solidRestDistance = 0.05f;
            flexParams.fluidRestDistance = 0.0f;
            
            flexParams.staticFriction = 0.0f;
            flexParams.particleFriction = 0.0025f; 
            flexParams.restitution = 0.0f;
            flexParams.adhesion = 0.0f;
            flexParams.sleepThreshold = 0.0f;
            flexParams.maxSpeed = float.MaxValue;
            flexParams.maxAcceleration = 100.0f;
            flexParams.shockPropagation = 0.0f;
            flexParams.dissipation = 0.0f;
            flexParams.damping = 0.0f;
            flexParams.cohesion = 0.025f;
            flexParams.surfaceTension = 0.0f;
            flexParams.viscosity = 0.0f;
            flexParams.vorticityConfinement = 0.0f;
            flexParams.anisotropyScale = 1.0f;
            flexParams.anisotropyMin = 0.01f;
            flexParams.anisotropyMax = 2.0f;
            flexParams.smoothing = 1.0f;
            flexParams.solidPressure = 1.0f;
            flexParams.freeSurfaceDrag = 0.0f;
            flexParams.buoyancy = 1.0f;
            flexParams.diffuseThreshold = 100.0f;
            flexParams.diffuseBuoyancy = 1.0f;
            flexParams.diffuseDrag = 0.8f;
            flexParams.diffuseBallistic = 16;
            flexParams.diffuseLifetime = 2.0f;
            flexParams.collisionDistance = 0.05f;
            flexParams.particleCollisionMargin = 0.0f;
            flexParams.shapeCollisionMargin = 0.0125f;
            // The later assignments of radius, numIterations and the others are what reach the
            // solver; numIterations ends at 8.
            flexParams.radius = radius * 1.05f;
            flexParams.dynamicFriction = 0.25f;
            flexParams.dissipation = 0.0f;
            flexParams.numIterations = 8;
            flexParams.viscosity = 0.0f;
            flexParams.collisionDistance = 0.05f;
            flexParams.relaxationMode = RelaxationMode.Global;
            flexParams.relaxationFactor = 0.25f;
            // Only drag, lift and wind come from the cloth settings; the rest are fixed every
            // call.
            flexParams.drag = clothSettings.Drag;
            flexParams.lift = clothSettings.Lift;
            flexParams.wind = clothSettings.Wind;

            solver.SolverParameters = flexParams;


            // Planes and colliders are re-sent each call so input changes apply on the next step.
            solver.SetCollisionPlanes(collisionPlanes,false);
            


            // Cleared first so colliders from the previous call are not kept.
            collisionObjectsContainer.Clear();
           
            for (int i = 0;  i< colliders.Count; ++i)
            {
                collisionObjectsContainer.AddCollisionObject(colliders[i]);
            }
            collisionObjectsContainer.SendToSolver(solver, true);

            // Applies the new parameters before stepping.
            solver.UpdateParameters();

            // When disabled, positions are still read back, so the outputs show the last simulated
            // state.
            if(enabled)
            solver.Update(timeStep, 2);
            environmentD3d.ReadPositionVelocity(solver);
            geom = environmentD3d.geometry;
            texCoords = environmentD3d.texcoordView;
            return environmentD3d.PositionBuffer.ReadView;
        }

        /// <summary>
        /// Releases the environment, then the solver, then the collider container.
        /// </summary>
        public void Dispose()
        {
            Utilities.SafeDispose(ref environmentD3d);
            Utilities.SafeDispose(ref solver);
            Utilities.SafeDispose(ref collisionObjectsContainer);
        }

        Direct3D11GraphicsDevice graphicsDevice;
        Solver solver;
        CollisionObjectsHostContainer collisionObjectsContainer;
        FlexEnvironmentD3D environmentD3d;

        /// <summary>
        /// Reused for the node's lifetime and reset on each rebuild.
        /// </summary>
        FlexEnvironmentHost environmentHost = new FlexEnvironmentHost(524288, 524288, 524288);

    }
}
