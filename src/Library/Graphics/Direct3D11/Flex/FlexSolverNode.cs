/*
 * Simulates cloth built from quad patches and returns a read view of the simulated particle
 * positions on each call. The solver, collider container and D3D environment are built on the
 * first call with a library, and again after a reset. Every four consecutive points of initial
 * become one subdivided spring grid, and the whole set is loaded into the solver. Each later call
 * rewrites the full parameter block, re-sends collision planes and colliders, steps the solver
 * when enabled, and reads positions back into D3D buffers. Those buffers provide the returned view
 * and the geometry and texture-coordinate outputs.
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
    /// Each instance keeps its own solver and environment between calls, so the simulation
    /// continues frame to frame. These fields stay null until a call arrives with a non-null
    /// library.
    /// </summary>
    [ServiceImporter, System.Runtime.InteropServices.ComVisible(false)]
    public class FlexSolverNode : IDisposable
    {
        /// <summary>
        /// The device is only stored here and is first used when the D3D environment is built.
        /// </summary>
        public FlexSolverNode(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
        }



        [Metadata("flt.library.graphics.direct3d11.particles.flex.quadpath", "QuadPatchCloth", "Flex", SubCategory = "Direct3D11", Author = "daldetro", Help = "")]
        [Operator(false)]
        public SeldaVik.Graphics.Direct3D11.StructuredBufferReadView This(
            FlexLibrary flexLibrary,
            [Default(new[] { 0.0f, -9.8f, 0 })] Vector3 gravity,
            Spread<Vector3> initial,
            [Default(6)] int subdivisionLevel,
            Spread<Vector3> velocity,
            ClothSimulationSettings clothSettings,
            [DataCollector]IReadOnlyList<Plane> collisionPlanes,
            [DataCollector]IReadOnlyList<CollisionObject> colliders,
            [Default(0.16f)] float timeStep,
            bool pinCorners,
            bool reset,
            out SeldaVik.Graphics.Direct3D11.Geometry geom,
            out SeldaVik.Graphics.Direct3D11.StructuredBufferReadView texCoords,
            int maxCount = 64 * 1024,
            float radius = 0.2f,
            bool enabled = true
            )
        {

            // With no library nothing can be built or stepped, so every output is null and any
            // existing solver is left as it is.
            if (flexLibrary == null)
            {
                geom = null;
                texCoords = null;
                return null;

            }


            // Reset disposes the solver and D3D environment so the block below builds everything
            // again from the current inputs. The collider container is not disposed here; it is
            // replaced during the rebuild.
            if (reset)
            {
                Utilities.SafeDispose(ref solver);
                Utilities.SafeDispose(ref environmentD3d);

            }

            // The environment host is reused, so it is cleared before generating. Without the
            // clear, particles from an earlier build would be added again.
            if (solver == null)
            {
                solver = new Solver(flexLibrary, maxCount, 0, 96, 6, FeatureMode.Default);
                collisionObjectsContainer = new CollisionObjectsHostContainer(flexLibrary, 32);

                environmentHost.Reset();

                // Points are read four at a time as patch corners, and integer division drops any
                // leftover. For example, 10 points give 2 patches and points 8 and 9 are ignored.
                // Patch i takes velocity[i].
                for (int i = 0; i < initial.SliceCount / 4; i++)
                {

                    var P1 = initial[i * 4];
                    var P2 = initial[i * 4 + 1];
                    var P3 = initial[i * 4 + 2];
                    var P4 = initial[i * 4 + 3];

                    // subdivisionLevel is passed for both grid directions, so the default of 6
                    // subdivides each patch edge equally.
                    Generators.CreateSpringGridFromPatch(
                        environmentHost,
                    P1,
                    P2,
                    P3,
                    P4,
                    subdivisionLevel,
                    subdivisionLevel,
                    0,
                    0.9f,
                    0.8f,
                    0.5f,
                    velocity[i],
                    1.0f,
                    pinCorners,
                    false
                    );

                }
                // Loads the generated particles and springs into the solver, all active, with self
                // collision and its filter on.
                environmentHost.Apply(solver, new FlexEnvironmentInitOptions { InitAllAsActive = true, SelfCollide = true, SelfCollideFilter = true });
                // Built after Apply from the filled host and the solver. Texture coordinates and
                // triangle indices are enabled because they feed the texCoords and geom outputs.
                environmentD3d = new FlexEnvironmentD3D(flexLibrary, solver, environmentHost, graphicsDevice, new FlexEnvironmentD3DOptions { enableTextureCoordinates = true, enableTriangleIndices = true });
            }


            // The parameter block is read, edited field by field, and only takes effect when
            // written back below.
            var flexParams = solver.SolverParameters;
            var size = Marshal.SizeOf(flexParams);
            flexParams.numIterations = 4;
            flexParams.gravity = gravity;

            // Particle radius is the input scaled by 1.05, so the default 0.2 becomes 0.21.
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
            // Some fields are assigned twice. The later value is what reaches the solver, so
            // numIterations ends at 8 rather than 4.
            flexParams.radius = radius * 1.05f;
            flexParams.dynamicFriction = 0.25f;
            flexParams.dissipation = 0.0f;
            flexParams.numIterations = 8;
            flexParams.viscosity = 0.0f;
            flexParams.collisionDistance = 0.05f;
            flexParams.relaxationMode = RelaxationMode.Global;
            flexParams.relaxationFactor = 0.25f;
            // Only drag, lift and wind come from the cloth settings. Every other field is fixed
            // and rewritten on each call.
            flexParams.drag = clothSettings.Drag;
            flexParams.lift = clothSettings.Lift;
            flexParams.wind = clothSettings.Wind;

            solver.SolverParameters = flexParams;


            // Planes and colliders are sent on every call, so input changes apply from the next
            // step.
            solver.SetCollisionPlanes(collisionPlanes, false);



            // The container is cleared first so colliders from the previous call do not linger.
            collisionObjectsContainer.Clear();

            for (int i = 0; i < colliders.Count; ++i)
            {
                collisionObjectsContainer.AddCollisionObject(colliders[i]);
            }
            collisionObjectsContainer.SendToSolver(solver, true);

            // Runs after all parameters, planes and colliders are set, and before the step that
            // uses them.
            solver.UpdateParameters();

            // When disabled, the solver is not stepped but positions are still read back, so the
            // outputs hold the frozen state.
            if (enabled)
                solver.Update(timeStep, 2);
            environmentD3d.ReadPositionVelocity(solver);
            geom = environmentD3d.geometry;
            texCoords = environmentD3d.texcoordView;
            return environmentD3d.PositionBuffer.ReadView;
        }

        /// <summary>
        /// Releases the D3D environment first, then the collider container, then the solver.
        /// </summary>
        public void Dispose()
        {
            Utilities.SafeDispose(ref environmentD3d);
            Utilities.SafeDispose(ref collisionObjectsContainer);
            Utilities.SafeDispose(ref solver);
        }

        Direct3D11GraphicsDevice graphicsDevice;
        Solver solver;
        CollisionObjectsHostContainer collisionObjectsContainer;
        FlexEnvironmentD3D environmentD3d;

        /// <summary>
        /// Lives as long as the node and is reset on each rebuild rather than recreated.
        /// </summary>
        FlexEnvironmentHost environmentHost = new FlexEnvironmentHost(524288, 524288, 524288);

    }
}
