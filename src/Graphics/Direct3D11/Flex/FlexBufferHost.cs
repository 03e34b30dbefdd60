/*
 * Stages Flex particle data on the CPU, pushes it into a Solver and mirrors solver output into
 * Direct3D 11 buffers. FlexEnvironmentHost owns one staging host per kind of data. Callers append
 * particles, springs, triangles and display indices, then Apply sets the active particle range and
 * has each host upload its lists. FlexEnvironmentD3D must be built after the host is filled,
 * because it sizes its GPU buffers from the host's counts at construction. ReadData then copies
 * solver results into those buffers on each call, and WritePositions or WriteVelocities send the
 * buffers back.
 */
using System;
using System.Collections.Generic;
using SeldaVik.Graphics.Direct3D11.Flex.Interop;
using SharpDX;
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using System.Linq;
using SharpDX.Direct3D11;
using SharpDX.Direct3D;

namespace SeldaVik.Graphics.Direct3D11.Flex
{
   /// <summary>
   /// Append grows positions, velocities, texture coordinates and group indices together, so
   /// ParticleCount, read from positions, indexes all four.
   /// </summary>
   public class FlexBufferHost
    {
        /// <summary>
        /// xyz holds the position and w the inverse mass passed to Append.
        /// </summary>
        public StructList<Vector4> positions;
        StructList<Vector3> velocities;
        public StructList<int> groupIndex;
        StructList<int> phase;
        /// <summary>
        /// Group given to every particle appended until the next NewGroupIndex call; it starts at
        /// 0.
        /// </summary>
        int currentGroupIndex = 0;

        public StructList<Vector2> textureCoordinates;
        public int ParticleCount { get { return positions.Count; }}

        /// <summary>
        /// Packs a phase word: the group goes in the low 20 bits, particle flags in bits 20–23 and
        /// shape channels in bits 24–30. Example: group 3 with the self-collide flag 0x00100000 and
        /// channels 0x7F000000 gives 0x7F100003. A group of 0x100000 or above loses its high bits.
        /// </summary>
        int NvFlexMakePhaseWithChannels(int group, int particleFlags, int shapeChannels)
        {
            return (group & 0x000FFFFF) |
                   (particleFlags & 0x00F00000) |
                   (shapeChannels & 0x7F000000);
        }

        public FlexBufferHost(int capacity)
        {
            positions = new StructList<Vector4>(capacity);
            velocities = new StructList<Vector3>(capacity);
            textureCoordinates = new StructList<Vector2>(capacity);
            groupIndex = new StructList<int>(capacity);
            phase = new StructList<int>(capacity);
        }


        /// <summary>
        /// Resizes the reserve of all five lists to the same capacity.
        /// </summary>
        public void SetCapacity(int newCapacity)
        {
            positions.SetCapacity(newCapacity);
            velocities.SetCapacity(newCapacity);
            textureCoordinates.SetCapacity(newCapacity);
            groupIndex.SetCapacity(newCapacity);
            phase.SetCapacity(newCapacity);
        }


        public void Append(Vector3 position, float invMass, Vector3 velocity)
        {
            // Particles without texture coordinates get (0,0), which keeps the texture coordinate
            // list aligned with positions.
            Append(position, invMass, velocity, Vector2.Zero);
        }
        /// <summary>
        /// phase is not filled here; Update rebuilds it from groupIndex.
        /// </summary>
        public void Append(Vector3 position, float invMass, Vector3 velocity, Vector2 texCoord)
        {
            positions.Add(new Vector4(position, invMass));
            velocities.Add(velocity);
            textureCoordinates.Add(texCoord);
            groupIndex.Add(currentGroupIndex);
        }


        public void NewGroupIndex()
        {
            currentGroupIndex++;
        }

        /// <summary>
        /// Uploads positions, velocities and phases. When EnableRestState is set, it also uploads
        /// the current positions again as the rest positions. The flag bits taken from options are
        /// the same for every particle; only the group differs.
        /// </summary>
        public void Update(Solver solver, FlexEnvironmentInitOptions options)
        {
            solver.SetParticles(positions.InternalArray, positions.Count);
            solver.SetVelocities(velocities.InternalArray, velocities.Count);
            int flags = 0;
            if (options.SelfCollide)
                flags |= 0x00100000;
            if (options.SelfCollideFilter)
                flags |= 0x00200000;
            if (options.EnableFluid)
                flags |= 0x00400000;
            
            // Rebuilt on each call from groupIndex, so particles appended since the last Update
            // get phases too.
            phase.SetCapacity(ParticleCount);
            for (int i = 0; i < ParticleCount; i++)
            {
                phase[i] = NvFlexMakePhaseWithChannels(groupIndex[i], flags, 0x7F000000);
            }

           
            solver.SetPhases(phase.InternalArray, ParticleCount);

            if (options.EnableRestState)
                solver.SetRestParticles(positions.InternalArray, positions.Count);


        }

        /// <summary>
        /// Clears every list and restarts group numbering at 0.
        /// </summary>
        public void Reset()
        {
            positions.Clear();
            velocities.Clear();
            textureCoordinates.Clear();
            groupIndex.Clear();
            phase.Clear();
            currentGroupIndex = 0;
        }
    }

    /// <summary>
    /// Direct3D 11 side of the Flex environment: the buffers the solver writes into, plus the index
    /// data used to draw particles.
    /// </summary>
    public class FlexEnvironmentD3D : IDisposable
    {
        readonly Direct3D11GraphicsDevice graphicsDevice;

        /// <summary>
        /// Per-particle buffers are sized from host.bufferHost.ParticleCount when the object is
        /// built, and nothing in this class resizes them later.
        /// </summary>
        public FlexD3DWriteableBuffer PositionBuffer;
        public FlexD3DWriteableBuffer VelocityBuffer;
        public FlexD3DWriteableBuffer SmoothedPositionBuffer;
        public FlexD3DWriteableBuffer DensityBuffer;
        public FlexD3DWriteableBuffer Aniso1;
        public FlexD3DWriteableBuffer Aniso2;
        public FlexD3DWriteableBuffer Aniso3;

        public FlexD3DWriteableBuffer RigidPositionBuffer;
        public FlexD3DWriteableBuffer RigidOrientationBuffer;

        public FlexD3DWriteableBuffer NeighbourCountBuffer;
        public FlexD3DWriteableBuffer NeighbourBuffer;
        public FlexD3DWriteableBuffer NeighbourIdToIntBuffer;
        public FlexD3DWriteableBuffer NeighbourIntToIdBuffer;

       

        WriteableStructuredBuffer normalBuffer;
        public StructuredBufferReadView normalView;
        FlexDirect3DBuffer flexNormalBuffer;

        public StructuredBufferReadView texcoordView;

        public Geometry geometry;
        public ImmutableIndexBuffer indexBuffer;
        ImmutableIndexBuffer indexBufferDisplay;

        FlexEnvironmentD3DOptions options;

        /// <summary>
        /// One Geometry per display description, each drawing its own region of the shared display
        /// index buffer.
        /// </summary>
        public List<Geometry> geometries;

        public FlexEnvironmentD3D(SeldaVik.Graphics.Direct3D11.Flex.FlexLibrary flexLibrary, Solver solver, FlexEnvironmentHost host, Direct3D11GraphicsDevice graphicsDevice, FlexEnvironmentD3DOptions options)
        {
            geometries = new List<Geometry>();

            this.options = options;
            this.graphicsDevice = graphicsDevice;
            PositionBuffer = new FlexD3DWriteableBuffer(flexLibrary, graphicsDevice, host.bufferHost.ParticleCount, SharpDX.Utilities.SizeOf<Vector4>());
            // Velocities take three floats, 12 bytes per particle, unlike the 16-byte Vector4
            // positions.
            VelocityBuffer = new FlexD3DWriteableBuffer(flexLibrary, graphicsDevice, host.bufferHost.ParticleCount, sizeof(float) * 3);
            SmoothedPositionBuffer = new FlexD3DWriteableBuffer(flexLibrary, graphicsDevice, host.bufferHost.ParticleCount, SharpDX.Utilities.SizeOf<Vector4>());
            // Optional buffers stay null when their option is off; ReadData checks the same
            // options before touching them.
            if (options.EnableAnisotropy)
            {
                Aniso1 = new FlexD3DWriteableBuffer(flexLibrary, graphicsDevice, host.bufferHost.ParticleCount, SharpDX.Utilities.SizeOf<Vector4>());
                Aniso2 = new FlexD3DWriteableBuffer(flexLibrary, graphicsDevice, host.bufferHost.ParticleCount, SharpDX.Utilities.SizeOf<Vector4>());
                Aniso3 = new FlexD3DWriteableBuffer(flexLibrary, graphicsDevice, host.bufferHost.ParticleCount, SharpDX.Utilities.SizeOf<Vector4>());
            }

            if (options.EnableDensity)
            {
                DensityBuffer = new FlexD3DWriteableBuffer(flexLibrary, graphicsDevice, host.bufferHost.ParticleCount, sizeof(float));
            }


            if (options.EnableRigid)
            {
                // Sized by rigid body count, not particle count.
                RigidPositionBuffer = new FlexD3DWriteableBuffer(flexLibrary, graphicsDevice, host.rigidBodyHost.RigidCount, SharpDX.Utilities.SizeOf<Vector3>());
                RigidOrientationBuffer = new FlexD3DWriteableBuffer(flexLibrary, graphicsDevice, host.rigidBodyHost.RigidCount, SharpDX.Utilities.SizeOf<Vector4>());
            }

            if (options.EnableNeightbours)
            {
                // Neighbour buffers are sized from the solver's maximum particle count rather than
                // the host's. The neighbour list holds MaxNeighborsPerParticle slots per particle.
                NeighbourCountBuffer = new FlexD3DWriteableBuffer(flexLibrary, graphicsDevice, solver.MaxParticles, sizeof(int));
                NeighbourIdToIntBuffer = new FlexD3DWriteableBuffer(flexLibrary, graphicsDevice, solver.MaxParticles, sizeof(int));
                NeighbourIntToIdBuffer = new FlexD3DWriteableBuffer(flexLibrary, graphicsDevice, solver.MaxParticles, sizeof(int));
                NeighbourBuffer = new FlexD3DWriteableBuffer(flexLibrary, graphicsDevice, solver.MaxParticles * solver.MaxNeighborsPerParticle, sizeof(int));
            }

            // Normals are always allocated, as one Vector4 per particle. Shaders read them through
            // normalView, and the same buffer is wrapped for Flex so ReadData can ask the solver
            // for normals.
            normalBuffer = this.graphicsDevice.ResourceFactory.CreateWriteableStructuredBuffer<Vector4>(host.bufferHost.ParticleCount);
            normalView = normalBuffer.AcquireReadView();
            flexNormalBuffer = FlexDirect3DBuffer.FromStructuredBuffer(flexLibrary, normalBuffer);

            if (options.enableTextureCoordinates)
            {
                // Texture coordinates are uploaded once from the host into an immutable buffer, so
                // later changes on the host are not seen here.
                using (var texCoordStructuredBuffer = this.graphicsDevice.ResourceFactory.CreateImmutableStructuredBuffer<Vector2>(host.bufferHost.textureCoordinates.InternalArray, host.bufferHost.ParticleCount))
                    texcoordView = texCoordStructuredBuffer.AcquireReadView();
            }

            if (options.enableTriangleIndices)
            {
                // With no triangles appended, geometry and indexBuffer stay null.
                if (host.triangleHost.TriangleCount > 0)
                {
                    geometry = host.CreateIndexOnlyGeometry(this.graphicsDevice, out indexBuffer);
                }
            }


            if (host.geometryDisplayHost.geometryIndices.Count > 0)
            {
                this.indexBufferDisplay = graphicsDevice.ResourceFactory.CreateImmutableIndexBuffer(host.geometryDisplayHost.geometryIndices.InternalArray, host.geometryDisplayHost.geometryIndices.Count);
            }

            for(var i = 0; i < host.geometryDisplayHost.geometryDescriptions.Count; i++)
            {
                var desc = host.geometryDisplayHost.geometryDescriptions[i];
                // Built from the Null vertex layout preset over the display index buffer;
                // SetIndexRegion then limits drawing to this description's StartIndex and
                // IndexCount.
                var geometry = new Geometry(desc.topology, GeometryLayout.AsPreset(VertexLayoutPreset.Null, VertexLayoutPacking.Array), graphicsDevice.GeometryBindingCache.GetBindingId(GeometryLayout.AsPreset(VertexLayoutPreset.Null, VertexLayoutPacking.Array)), indexBufferDisplay, null);
                geometry.SetIndexRegion(desc.StartIndex, desc.IndexCount);
                geometries.Add(geometry);
            }
        }

        /// <summary>
        /// Copies positions and velocities from the solver into the Flex views of the GPU buffers,
        /// using each buffer's element count.
        /// </summary>
        public void ReadPositionVelocity(Solver solver)
        {
            solver.GetParticles(PositionBuffer.FlexBuffer, PositionBuffer.ElementCount);
            solver.GetVelocities(VelocityBuffer.FlexBuffer, VelocityBuffer.ElementCount);
        }
        public void ReadData(Solver solver, bool enableSmoothing)
        {
            ReadPositionVelocity(solver);

            // Smoothed positions and densities reuse the position buffer's element count, which is
            // the particle count at construction.
            if(enableSmoothing) solver.GetSmoothParticles(SmoothedPositionBuffer.FlexBuffer, PositionBuffer.ElementCount);
            if (options.EnableAnisotropy)
                solver.GetAnisotropy(Aniso1.FlexBuffer, Aniso2.FlexBuffer, Aniso3.FlexBuffer);
            if (options.EnableDensity)
                solver.GetDensities(DensityBuffer.FlexBuffer, PositionBuffer.ElementCount);
            if(flexNormalBuffer != null)
                 solver.GetNormals(flexNormalBuffer, PositionBuffer.ElementCount);
            if (options.EnableRigid)
                solver.GetRigidBodies(null, null, null, null, null, null, null, RigidOrientationBuffer.FlexBuffer, RigidPositionBuffer.FlexBuffer);

            if (options.EnableNeightbours)
                solver.GetNeighbors(NeighbourBuffer.FlexBuffer, NeighbourCountBuffer.FlexBuffer, NeighbourIdToIntBuffer.FlexBuffer, NeighbourIntToIdBuffer.FlexBuffer);
        }



       
        public void WritePositions(Solver solver)
        {
            solver.SetParticles(PositionBuffer.FlexBuffer, PositionBuffer.ElementCount);
        }


         public void WriteVelocities(Solver solver)
        {
            solver.SetVelocities(VelocityBuffer.FlexBuffer, VelocityBuffer.ElementCount);
        }

        /// <summary>
        /// Disposes the buffers and views created in the constructor, including the optional ones,
        /// through SafeDispose by reference.
        /// </summary>
        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref PositionBuffer);
            SeldaVik.Core.Utilities.SafeDispose(ref VelocityBuffer);
            SeldaVik.Core.Utilities.SafeDispose(ref SmoothedPositionBuffer);
            SeldaVik.Core.Utilities.SafeDispose(ref indexBuffer);
            SeldaVik.Core.Utilities.SafeDispose(ref normalView);
            SeldaVik.Core.Utilities.SafeDispose(ref normalBuffer);
            SeldaVik.Core.Utilities.SafeDispose(ref flexNormalBuffer);
            SeldaVik.Core.Utilities.SafeDispose(ref texcoordView);
            SeldaVik.Core.Utilities.SafeDispose(ref indexBufferDisplay);
            SeldaVik.Core.Utilities.SafeDispose(ref DensityBuffer);
            SeldaVik.Core.Utilities.SafeDispose(ref Aniso1);
            SeldaVik.Core.Utilities.SafeDispose(ref Aniso2);
            SeldaVik.Core.Utilities.SafeDispose(ref Aniso3);
            SeldaVik.Core.Utilities.SafeDispose(ref RigidPositionBuffer);
            SeldaVik.Core.Utilities.SafeDispose(ref RigidOrientationBuffer);
            SeldaVik.Core.Utilities.SafeDispose(ref NeighbourCountBuffer);
            SeldaVik.Core.Utilities.SafeDispose(ref NeighbourBuffer);
            SeldaVik.Core.Utilities.SafeDispose(ref NeighbourIdToIntBuffer);
            SeldaVik.Core.Utilities.SafeDispose(ref NeighbourIntToIdBuffer);
        }
    }
 

    /// <summary>
    /// Options read by FlexEnvironmentHost.Apply and FlexBufferHost.Update when data is pushed to
    /// the solver.
    /// </summary>
    public struct FlexEnvironmentInitOptions
    {
        public bool SelfCollide;
        public bool SelfCollideFilter;
        public bool InitAllAsActive;
        public bool EnableRestState;
        public bool EnableFluid;

        public static FlexEnvironmentInitOptions Default
        {
            get {
                // EnableFluid is not set and so defaults to false.
                return new FlexEnvironmentInitOptions { InitAllAsActive = true, SelfCollide = true, SelfCollideFilter = false, EnableRestState = false};
            }
        }
    }

    /// <summary>
    /// Collects everything a scene sends to the solver: particles, springs, triangles, inflatables,
    /// display indices and rigid bodies. Fill it through the Append methods and then call Apply;
    /// Reset empties every part for reuse.
    /// </summary>
    public class FlexEnvironmentHost
    {        
        public FlexBufferHost bufferHost;
        public FlexSpringListHost springHost;
        public FlexTriangleHost triangleHost;
        public FlexInflatableHost inflatableHost;
        public FlexGeometryDisplayHost geometryDisplayHost;
        public FlexRigidBodyHost rigidBodyHost;

        
        int NvFlexMakePhaseWithChannels(int group, int particleFlags, int shapeChannels)
        {
            return (group & 0x000FFFFF) |
                   (particleFlags & 0x00F00000) |
                   (shapeChannels & 0x7F000000);
        }


        public FlexEnvironmentHost(int bufferCapacity, int springCapacity, int triangleCapacity)
        {
            bufferHost = new FlexBufferHost(bufferCapacity);
            springHost = new FlexSpringListHost(springCapacity);
            triangleHost = new FlexTriangleHost(triangleCapacity);
            // The inflatable and rigid body hosts start with fixed capacities of 16 and 1024
            // instead of taking a constructor argument.
            inflatableHost = new FlexInflatableHost(16);
            // Display indices share the triangle capacity.
            geometryDisplayHost = new FlexGeometryDisplayHost(triangleCapacity);
            rigidBodyHost = new FlexRigidBodyHost(1024);
        }


        public void AppendParticle(Vector3 position, float invMass, Vector3 velocity)
        {
            bufferHost.Append(position, invMass, velocity);
        }

        public void AppendParticle(Vector3 position, float invMass, Vector3 velocity, Vector2 texCoord)
        {
            bufferHost.Append(position, invMass, velocity, texCoord);
        }

         public void AppendString(int from, int to, float stiffness)
        {
            // from and to are particle indices, and the spring host also receives the shared
            // positions list.
            springHost.Append(bufferHost.positions, from, to, stiffness);
        }

         public void AppendTriangle(int i0, int i1, int i2, Vector3 normal)
        {
            triangleHost.Append(i0, i1, i2, normal);
        }
   
         public void AppendDisplayIndex(int index)
        {
            geometryDisplayHost.Append(index);
        }
         public void AppendGeometryDescription(GeometryDisplayDescription desc)
        {
            geometryDisplayHost.AddGeometry(desc);
        }

        public void Reset()
        {
            bufferHost.Reset();
            springHost.Reset();
            triangleHost.Reset();
            inflatableHost.Reset();
            geometryDisplayHost.Reset();
            rigidBodyHost.Reset();
        }

        /// <summary>
        /// Pushes all staged data into the solver. The active count is set to the particle count
        /// whether or not InitAllAsActive is set; only the SetActive call depends on it. The rigid
        /// body host is handed bufferHost along with the solver.
        /// </summary>
        public void Apply(Solver solver, FlexEnvironmentInitOptions options)
        {
            int particles = bufferHost.ParticleCount;

            if (options.InitAllAsActive)
                solver.SetActive(particles);

            solver.SetActiveCount(particles);


            bufferHost.Update(solver, options);
            springHost.Update(solver);
            triangleHost.Update(solver);
            inflatableHost.Update(solver);
            rigidBodyHost.Update(solver, bufferHost);
        }


        
    }


        public static class FlexEnvironmentHostExtensions
        {
            public static ImmutableIndexBuffer CreateIndexBuffer(this FlexEnvironmentHost host, Direct3D11GraphicsDevice graphicsDevice)
            {
                // Each triangle contributes three indices, so the buffer holds TriangleCount * 3
                // entries from triangleHost.indices.
                return graphicsDevice.ResourceFactory.CreateImmutableIndexBuffer(host.triangleHost.indices.InternalArray, host.triangleHost.TriangleCount * 3);
            }
            
            /// <summary>
            /// Returns a triangle-list Geometry with the Null vertex layout preset over a new index
            /// buffer. That buffer is handed back through indexBuffer, so the caller owns it and
            /// must dispose it.
            /// </summary>
            public static Geometry CreateIndexOnlyGeometry(this FlexEnvironmentHost host, Direct3D11GraphicsDevice graphicsDevice, out ImmutableIndexBuffer indexBuffer)
            {

                indexBuffer = CreateIndexBuffer(host, graphicsDevice);
                return new Geometry(PrimitiveTopology.TriangleList, GeometryLayout.AsPreset(VertexLayoutPreset.Null, VertexLayoutPacking.Array), graphicsDevice.GeometryBindingCache.GetBindingId(GeometryLayout.AsPreset(VertexLayoutPreset.Null, VertexLayoutPacking.Array)), indexBuffer, null);

            }
        }

  
   
}
