/*
 * Turns a mesh into pressurised particle bodies, one copy per world matrix, and returns a read
 * view of their simulated positions. On the first call or after a reset, it reads positions,
 * triangle indices and optional texture coordinates back from the mesh's GPU buffers to the CPU.
 * It then builds one transformed triangle mesh per matrix and loads them all into a new solver.
 * Each call applies the settings, sets the pressure of every copy, re-sends planes and colliders,
 * steps with the given substep count and reads the data back. The readback fills the geometry,
 * normals and texture-coordinate outputs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
    /// Solver, collider container and D3D environment persist across calls and are null until a
    /// successful build.
    /// </summary>
    [ServiceImporter, System.Runtime.InteropServices.ComVisible(false)]
    public class Inflatable : IDisposable
    {
        /// <summary>
        /// The device is stored because it supplies the readback pipeline and the D3D environment.
        /// </summary>
        public Inflatable(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
        }



        [Metadata("flt.library.graphics.direct3d11.particles.flex.inflatable", "Inflatable", "Flex", SubCategory = "Direct3D11", Author = "daldetro", Help = "")]
        [Operator(false)]
        public SeldaVik.Graphics.Direct3D11.StructuredBufferReadView This(
            FlexLibrary flexLibrary,
            SeldaVik.Graphics.Direct3D11.Geometry initialGeometry,
            Spread<Matrix> world,
            Spread<Vector3> velocity,
            FlexSettings settings,
            [DataCollector]IReadOnlyList<Plane> collisionPlanes,
            [DataCollector]IReadOnlyList<CollisionObject> colliders,
            [Default(0.16f)] float timeStep,
            bool reset,
            out SeldaVik.Graphics.Direct3D11.Geometry geom,
            out SeldaVik.Graphics.Direct3D11.StructuredBufferReadView normalsView,
            out SeldaVik.Graphics.Direct3D11.StructuredBufferReadView texCoordView,
            float pressure,
            bool enableRestState,
            float stretchStiffness = 0.8f,
            float bendStiffness = 0.8f,
            int substeps = 2,
            bool selfCollide = false,
            bool flipNormals = false,
            bool enableUV = false,
            int maxCount = 64 * 1024,
            bool enabled = true
            )
        {

            // With no library all three outputs are null and existing state is kept.
            if (flexLibrary == null)
            {
                geom = null;
                normalsView = null;
                texCoordView = null;
                return null;

            }


            // The solver and D3D environment are disposed so the block below rebuilds from the
            // current mesh and matrices.
            if (reset)
            {
                Utilities.SafeDispose(ref solver);
                Utilities.SafeDispose(ref environmentD3d);

            }

            if (solver == null)
            {
                solver = new Solver(flexLibrary, maxCount, 0, 96, 6, FeatureMode.Default);
                collisionObjectsContainer = new CollisionObjectsHostContainer(flexLibrary, 32);

                // Cleared so a rebuild does not add the previous meshes again.
                environmentHost.Reset();
                // Positions and an index buffer are required; TEXCOORD is optional.
                var hasPositions = initialGeometry.TryGetReadView("POSITION", out var inPositionReadView);
                initialGeometry.TryGetReadView("TEXCOORD", out var inTexcoordReadView);
                var hasIndices = initialGeometry.TryGetIndexBufferReadView(out var inIndexReadView);
                // On a mesh without positions or indices, the solver and container just created
                // are disposed, so the next call tries the build again.
                if (!hasPositions || !hasIndices)
                {
                    Utilities.SafeDispose(ref solver);
                    Utilities.SafeDispose(ref collisionObjectsContainer);
                    geom = null;
                    normalsView = null;
                    texCoordView = null;
                    return null;
                }


                // Copies the buffers to CPU arrays; this only happens during a build, not on every
                // frame.
                var init = graphicsDevice.GraphicsContext.ReadbackPipeline.ReadBufferDebug<Vector3>(inPositionReadView.ParentBuffer);
                Vector2[] uvs = null;
                // UVs are read only when the mesh has them and enableUV is set; otherwise null is
                // passed to the generator.
                if (inTexcoordReadView != null & enableUV)
                    uvs = graphicsDevice.GraphicsContext.ReadbackPipeline.ReadBufferDebug<Vector2>(inTexcoordReadView.ParentBuffer);
                var triangles = graphicsDevice.GraphicsContext.ReadbackPipeline.ReadBufferDebug<Int3>(inIndexReadView.ParentBuffer);
                // A separate array of the same length, overwritten for each matrix, so init keeps
                // the untransformed positions.
                var initV3 = init.Select(x => x).ToArray();
                // One mesh copy per matrix. For example, 3 matrices give 3 copies, each starting
                // with velocity[0].
                for (int j = 0; j < world.SliceCount; j++)
                {
                    for (int i = 0; i < init.Length; i++)
                    {
                        initV3[i] = Vector3.TransformCoordinate(init[i], world[j]);
                    }



                    Generators.CreateTriangleMesh(environmentHost, initV3, uvs, triangles, 0, stretchStiffness, bendStiffness, velocity[0], 1.0f, pressure, flipNormals);
                    // The group index is advanced after each copy so the next copy is generated
                    // under a new one.
                    environmentHost.bufferHost.NewGroupIndex();
                }

                // Self collision and rest state follow the inputs, and every particle starts
                // active.
                environmentHost.Apply(solver, new FlexEnvironmentInitOptions { InitAllAsActive = true, SelfCollide = selfCollide, SelfCollideFilter = false, EnableRestState = enableRestState });
                environmentD3d = new FlexEnvironmentD3D(flexLibrary, solver, environmentHost, graphicsDevice, new FlexEnvironmentD3DOptions { enableTextureCoordinates = true,enableTriangleIndices = true});
            }

            // Settings edit the parameter block by reference, then the block is written back.
            var p = solver.SolverParameters;
            settings.Apply(ref p);
            solver.SolverParameters = p;


            solver.SetCollisionPlanes(collisionPlanes, false);
            // Pressure is set for indices 0 to world.SliceCount − 1, matching one entry per copy
            // made at build time.
            for (int i = 0; i < world.SliceCount; i++)
            {
                environmentHost.inflatableHost.SetPressure(i, pressure);
            }
            // Sends the new pressures to the solver before stepping.
            environmentHost.inflatableHost.Update(solver);
            collisionObjectsContainer.Clear();

            // The container is cleared just above, so only this call's colliders are sent.
            for (int k = 0; k < colliders.Count; ++k)
            {
                collisionObjectsContainer.AddCollisionObject(colliders[k]);
            }
            collisionObjectsContainer.SendToSolver(solver, true);

            solver.UpdateParameters();

            // Uses the substeps input rather than a fixed count. When disabled, the data is still
            // read back.
            if (enabled)
                solver.Update(timeStep, substeps);
            // Reads back the data that feeds the geometry, normals and texture-coordinate outputs.
            environmentD3d.ReadData(solver,false);
            geom = environmentD3d.geometry;
            normalsView = environmentD3d.normalView;
            texCoordView = environmentD3d.texcoordView;
            return environmentD3d.PositionBuffer.ReadView;
        }

        /// <summary>
        /// Releases the environment, then the collider container, then the solver.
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
        /// Reused for the node's lifetime and reset on each rebuild.
        /// </summary>
        FlexEnvironmentHost environmentHost = new FlexEnvironmentHost(524288, 524288, 524288);

    }
}
