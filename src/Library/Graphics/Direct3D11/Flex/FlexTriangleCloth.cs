/*
 * Builds cloth from an input triangle mesh on the first call and after a reset, then steps it on
 * every later call. On build, positions, indices and, if allowed, texture coordinates are read
 * back to the CPU. Each triangle is transformed by world and generated as subdivided cloth into
 * environmentHost. The host is then applied to a new solver and wrapped in a FlexEnvironmentD3D
 * that owns the output buffers. Each call with a library then copies the settings into the solver
 * parameters, resends planes and colliders, optionally steps, and reads positions and velocities
 * back. The solver, collider container and D3D environment persist in fields across calls until
 * Dispose.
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
    /// Triangle cloth node: subdivides every triangle of an input mesh into cloth and steps it with
    /// externally supplied solver settings.
    /// </summary>
    [ServiceImporter, System.Runtime.InteropServices.ComVisible(false)]
    public class FlexTriangleCloth : IDisposable
    {
        /// <summary>
        /// The device is kept for the CPU readback of the input geometry and for creating the D3D
        /// environment at build time.
        /// </summary>
        public FlexTriangleCloth(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
        }
        
        [Metadata("flt.library.graphics.direct3d11.particles.flex.trianglecloth", "TriangleCloth", "Flex", SubCategory = "Direct3D11", Author = "daldetro", Help = "")]
        [Operator(false)]
        public SeldaVik.Graphics.Direct3D11.StructuredBufferReadView This(
            FlexLibrary flexLibrary,
            SeldaVik.Graphics.Direct3D11.Geometry initialGeometry,
            Matrix world,
            Spread<Vector3> velocity,
            FlexSettings settings,
            [DataCollector]IReadOnlyList<Plane> collisionPlanes,
            [DataCollector]IReadOnlyList<CollisionObject> colliders,
            [Default(0.16f)] float timeStep,
            float sitffness,
            bool reset,
            out SeldaVik.Graphics.Direct3D11.Geometry geom,
            out SeldaVik.Graphics.Direct3D11.StructuredBufferReadView texCoords,
            int maxCount = 64 * 1024,
            bool enabled = true,
            bool allowUv = false
            )
        {

            // Returns before any field is touched, so an existing simulation resumes unchanged
            // once a library is supplied again.
            if (flexLibrary == null)
            {
                geom = null;
                texCoords = null;
                return null;

            }


            // Disposal leaves solver null so the rebuild below happens on this same call.
            if (reset)
            {
                Utilities.SafeDispose(ref solver);
                Utilities.SafeDispose(ref environmentD3d);

            }

            if (solver == null)
            {
                solver = new Solver(flexLibrary, maxCount, 0, 96, 6, FeatureMode.Default);
                collisionObjectsContainer = new CollisionObjectsHostContainer(flexLibrary, 32);

                // Clears earlier cloth so a rebuild does not duplicate particles.
                environmentHost.Reset();

                var hasPositions = initialGeometry.TryGetReadView("POSITION", out var inPositionReadView);
                var hasIndices = initialGeometry.TryGetIndexBufferReadView(out var inIndexReadView);
                // On missing data, the new solver and container are disposed and no environment is
                // created. Solver is left null, so every following call retries the build until
                // the geometry has both buffers.
                if (!hasPositions || !hasIndices)
                {
                    Utilities.SafeDispose(ref solver);
                    Utilities.SafeDispose(ref collisionObjectsContainer);
                    geom = null;
                    texCoords = null;
                    return null;
                }

              
                // Geometry is read back to the CPU only while building; later frames use solver
                // data alone.
                var init = graphicsDevice.GraphicsContext.ReadbackPipeline.ReadBufferDebug<Vector3>(inPositionReadView.ParentBuffer);
                // Reading the index buffer as Int3 groups every three consecutive indices into one
                // triangle.
                var triangles = graphicsDevice.GraphicsContext.ReadbackPipeline.ReadBufferDebug<Int3>(inIndexReadView.ParentBuffer);
                var hasTexCoords = initialGeometry.TryGetReadView("TEXCOORD", out var inTexcoordReadView);
                
                Vector2[] uvs = null;
                // Texture coordinates are used only when the geometry has them and allowUv is set;
                // otherwise uvs stays null and the untextured path runs.
                if(hasTexCoords & allowUv)
                uvs = graphicsDevice.GraphicsContext.ReadbackPipeline.ReadBufferDebug<Vector2>(inTexcoordReadView.ParentBuffer);

                

                // Each triangle is generated on its own from its three transformed corners, all
                // with velocity[0].
                for (int i = 0; i < triangles.Length; i++)
                {
                    var tri = triangles[i];
                    // TransformCoordinate applies the full world matrix, including translation, so
                    // cloth is generated in world space. A vertex shared by several triangles is
                    // transformed once for each of them.
                    var p1 = Vector3.TransformCoordinate(init[tri.X], world);
                    var p2 = Vector3.TransformCoordinate(init[tri.Y], world);
                    var p3 = Vector3.TransformCoordinate(init[tri.Z], world);

                    if (hasTexCoords & allowUv)
                    {
                        // UVs are looked up with the same indices as positions, so the TEXCOORD
                        // buffer must cover every index that appears in the triangles.
                        var uv1 = uvs[tri.X];
                        var uv2 = uvs[tri.Y];
                        var uv3 = uvs[tri.Z];

                        Generators.CreateSubDivTriangleUV(environmentHost, p1, p2, p3, uv1, uv2, uv3, 0, sitffness, velocity[0], 1.0f);
                    }
                    else
                    {
                        Generators.CreateSubDivTriangle(environmentHost, p1, p2, p3, 0, sitffness, velocity[0], 1.0f);

                    }

                }

                    // The D3D environment is created after Apply, from the same host and solver,
                    // with texture coordinates and triangle indices enabled.
                    environmentHost.Apply(solver, new FlexEnvironmentInitOptions { InitAllAsActive = true, SelfCollide = true, SelfCollideFilter = true });
                environmentD3d = new FlexEnvironmentD3D(flexLibrary, solver, environmentHost, graphicsDevice, new FlexEnvironmentD3DOptions { enableTextureCoordinates = true, enableTriangleIndices = true });
            }


            var flexParams = solver.SolverParameters;
            // Settings are applied onto the solver's current parameters, so fields the settings
            // leave untouched keep their values.
            settings.Apply(ref flexParams);

            // Writing the edited parameters back is what hands them to the solver;
            // UpdateParameters further down then commits them.
            solver.SolverParameters = flexParams;

            
            // Planes are resent on every call, so changing the plane input takes effect without a
            // reset.
            solver.SetCollisionPlanes(collisionPlanes, false);



            // The container is emptied and refilled from colliders on every call; with an empty
            // list, nothing is added before sending.
            collisionObjectsContainer.Clear();

            for (int i = 0; i < colliders.Count; ++i)
            {
                collisionObjectsContainer.AddCollisionObject(colliders[i]);
            }
            collisionObjectsContainer.SendToSolver(solver, true);

            // Comes after parameters, planes and colliders are set, so this call's step uses all
            // of them.
            solver.UpdateParameters();

            // Substeps are fixed at 2; disabled only skips stepping, readback still runs.
            if (enabled)
                solver.Update(timeStep, 2);
            // Only positions and velocities are copied into the output buffers. Triangle indices
            // and texture coordinates stay as created at build time.
            environmentD3d.ReadPositionVelocity(solver);
            geom = environmentD3d.geometry;
            texCoords = environmentD3d.texcoordView;
            return environmentD3d.PositionBuffer.ReadView;
        }

        public void Dispose()
        {
            // The environment is released before the solver it was built from.
            Utilities.SafeDispose(ref environmentD3d);
            Utilities.SafeDispose(ref solver);
            Utilities.SafeDispose(ref collisionObjectsContainer);
        }

        Direct3D11GraphicsDevice graphicsDevice;
        /// <summary>
        /// A null solver marks the node as unbuilt; the check on each call uses it to trigger a
        /// build.
        /// </summary>
        Solver solver;
        CollisionObjectsHostContainer collisionObjectsContainer;
        FlexEnvironmentD3D environmentD3d;

        /// <summary>
        /// The host lives as long as the node and is Reset before each build rather than replaced.
        /// </summary>
        FlexEnvironmentHost environmentHost = new FlexEnvironmentHost(524288, 524288, 524288);

    }
}
