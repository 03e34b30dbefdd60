/*
 * Emits particles onto mesh triangles on the GPU. The constructor builds a fixed table of 65536
 * barycentric samples and a dynamic constant buffer. Each Emit call then fills the constant buffer
 * from the public fields and checks which streams the geometry exposes and which attributes the
 * particle system asks for. It picks a matching compute shader variant, binds the inputs to fixed
 * slots, dispatches a pass sized by the vertex count and returns the mask of attributes it wrote.
 * Dispose releases the sample table view, the constant buffer and the shader collection.
 */
using System;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Maths.Generators;
using SharpDX;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    /// <summary>
    /// Emits particles on mesh triangles using barycentric samples from a precomputed table.
    /// </summary>
    public class GeometryFaceEmitter : IParticleEmitter, IDisposable
    {
        /// <summary>
        /// Kept after construction for the sampler lookup in Emit and for handing the shader
        /// collection back in Dispose.
        /// </summary>
        private Direct3D11GraphicsDevice graphicsDevice;
        public string Name { get { return "Geometry Face"; } }

        /// <summary>
        /// Set true by the constructor; when false, Emit returns DidNotRun before any GPU state is
        /// touched.
        /// </summary>
        public bool Enabled;

        #region Properties

        /// <summary>
        ///     Specifies the ID of this emitter.
        /// </summary>
        public int EmitterID;


        /// <summary>
        ///     The geometry to stream from.
        /// </summary>
        public Geometry Geometry;

        /// <summary>
        /// Bound at slot 3 on every emit, even when null, but texture color is chosen only when
        /// color is written and the geometry has TEXCOORD.
        /// </summary>
        public Texture2dReadView InputTexture;


        /// <summary>
        /// Set in SharpDX's own layout; Emit transposes it before upload.
        /// </summary>
        public Matrix Transform;
        public Color4 BaseColor;

        /// <summary>
        /// Copied to the constant buffer unchanged and defaults to one on every axis.
        /// </summary>
        public Vector3 VelocityScale;

        /// <summary>
        /// Taken as an absolute value before upload, so a negative offset acts like a positive one.
        /// </summary>
        public int BarycentricOffset;

        #endregion

        /// <summary>
        /// Emit relies on all three resources freed here, so it must not be called after this.
        /// </summary>
        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref baryCentricBufferView);
            SeldaVik.Core.Utilities.SafeDispose(ref cbuffer);
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
        }

        /// <summary>
        /// Holds the compute shader variants that Emit selects by its feature flags.
        /// </summary>
        private GeometryFaceEmitterShaders shaders;

        /// <summary>
        /// Reused across calls; Emit overwrites every field before uploading it.
        /// </summary>
        private data bufferData;
        private DynamicConstantBuffer cbuffer;

        /// <summary>
        /// Sets the defaults and allocates the resources kept for the emitter's lifetime.
        /// </summary>
        public GeometryFaceEmitter(Direct3D11GraphicsDevice graphicsDevice)
        {
            Enabled = true;
            Transform = Matrix.Identity;
            BaseColor = (Color4)Color.White;
            VelocityScale = Vector3.One;
            this.graphicsDevice = graphicsDevice;
            shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<GeometryFaceEmitterShaders>();
            cbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<data>();

            // 65536 barycentric samples generated once with seed 0, so placement repeats across
            // runs.
            var basyCenters = BarycentricGenerator.Generate(0, BaryCount);
            // The buffer object is disposed at the end of the using block while its read view is
            // kept; that view is what Dispose later frees.
            using (var vertexBuffer = graphicsDevice.ResourceFactory.CreateImmutableStructuredBuffer(basyCenters, BaryCount))
                baryCentricBufferView = vertexBuffer.AcquireReadView();
        }

        public ParticleEmitterResult Emit(Direct3D11GraphicsContext graphicsContext, ParticleEmitterContext emitterContext)
        {
            if (Geometry == null || !Enabled) return ParticleEmitterResult.DidNotRun();

            bufferData.Transform = Matrix.Transpose(Transform);
            bufferData.BaseColor = BaseColor;
            bufferData.VelocityScale = VelocityScale;

            // One particle per vertex count, not per face, even though it samples triangles.
            bufferData.VertexCount = Geometry.VertexBuffers[0].VertexCountView.VertexCount;

            bufferData.EmitterID = EmitterID;
            // For example, -3 is uploaded as 3.
            bufferData.BarycentricOffset = Math.Abs(BarycentricOffset);

            RawBufferReadView vertexPrimitiveView;
            var hasPrimitives = Geometry.TryGetReadView("POSITION", out vertexPrimitiveView);

            RawBufferReadView normalsView;
            var hasNormals = Geometry.TryGetReadView("NORMAL", out normalsView);

            RawBufferReadView texCoordsView;
            var hasTexCoords = Geometry.TryGetReadView("TEXCOORD", out texCoordsView);

            RawBufferReadView faceView;
            // The index buffer supplies the triangles; without it Emit returns DidNotRun below.
            var hasIndices = Geometry.TryGetIndexBufferReadView(out faceView);

            RawBufferReadView objectView;
            var hasGeomId = Geometry.TryGetReadView("OBJECTID", out objectView);

            var withInitPos = emitterContext.ResourceBinder.HasAttribute(ParticleAttribute.InitialPosition);
            var withColor = emitterContext.ResourceBinder.HasAttribute(ParticleAttribute.Color);
            // Having normals and writing them are separate choices, so the shader variant gets
            // both hasNormals and withNormals.
            var withNormals = emitterContext.ResourceBinder.HasAttribute(ParticleAttribute.Normals) && hasNormals;
            var withEmitterId = emitterContext.ResourceBinder.HasAttribute(ParticleAttribute.EmitterID);
            var withCustom = emitterContext.ResourceBinder.HasAttribute(ParticleAttribute.Custom);


            // Faces need both positions and an index buffer.
            if (!hasPrimitives || !hasIndices)
            {
                return ParticleEmitterResult.DidNotRun();
            }

            var attributes = ParticleAttribute.Position | ParticleAttribute.Velocity;
            if (withColor)
                attributes |= ParticleAttribute.Color;

            if (withNormals)
                attributes |= ParticleAttribute.Normals;

            if (withEmitterId)
                attributes |= ParticleAttribute.EmitterID;

            // Unlike GeometryEmitter, initial position is added to the written attributes here.
            if (withInitPos)
                attributes |= ParticleAttribute.InitialPosition;

            // Custom is marked as written only when the mesh also has an OBJECTID stream.
            if (withCustom && hasGeomId)
                attributes |= ParticleAttribute.Custom;



            var useTexture = false;
            // Texture color needs texture coordinates and a bound texture, and applies only when
            // color is written.
            if (withColor)
                useTexture = hasTexCoords && (InputTexture != null);


            var shader = shaders.GetEmitter(withInitPos, withColor, hasNormals, withNormals, useTexture, withEmitterId);
            graphicsContext.SetComputeState(shader);

            // The write binding is taken before the inputs are bound and released only after the
            // dispatch and the detach.
            var writeBind = emitterContext.ResourceBinder.BindForWrite(graphicsContext, attributes);
            graphicsContext.WriteConstantBuffer(cbuffer, ref bufferData);
            graphicsContext.ResourceBindings.AttachConstantBuffer(cbuffer, 0);
            graphicsContext.ResourceBindings.AttachBufferReadView(vertexPrimitiveView, 0);
            graphicsContext.ResourceBindings.AttachBufferReadView(normalsView, 1);
            graphicsContext.ResourceBindings.AttachBufferReadView(texCoordsView, 2);
            // Object IDs sit at slot 6 here, where GeometryEmitter uses slot 5, because slots 4
            // and 5 hold the face data.
            graphicsContext.ResourceBindings.AttachBufferReadView(objectView, 6);
            graphicsContext.ResourceBindings.AttachTextureReadView(InputTexture, 3);
            graphicsContext.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearClamp), 0);
            graphicsContext.ResourceBindings.AttachBufferReadView(faceView, 4);
            graphicsContext.ResourceBindings.AttachBufferReadView(baryCentricBufferView, 5);

            // There is no fixed-count mode here, so a mesh with 1000 vertices emits 1000 particles
            // whatever its triangle count.
            int EmitCount = bufferData.VertexCount;

            graphicsContext.DispatchX(EmitCount, 128);
            // Clears slots 0 to 6, which covers every read view bound above.
            graphicsContext.ResourceBindings.DetachResourceReadViews(0, 7);
            writeBind.Dispose();

            // The reported count is the requested count, so a zero vertex count reports zero
            // particles.
            return ParticleEmitterResult.Static((uint)EmitCount, attributes);
        }



        /// <summary>
        /// 1 &lt;&lt; 16 = 65536 barycentric samples.
        /// </summary>
        private const int BaryCount = (1 << 16);
        /// <summary>
        /// Created in the constructor and bound at slot 5 on every emit.
        /// </summary>
        StructuredBufferReadView baryCentricBufferView;

        /// <summary>
        /// Layout must match the face emitter shader's constant buffer.
        /// </summary>
        private struct data
        {
            public Matrix Transform;

            public Color4 BaseColor;

            public int VertexCount;


            public Vector3 VelocityScale;

            public int EmitterID;


            /// <summary>
            /// Holds the absolute value of the public BarycentricOffset field.
            /// </summary>
            public int BarycentricOffset;
        }
    }
}
