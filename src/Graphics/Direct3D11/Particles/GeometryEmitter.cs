/*
 * Emits particles from the vertices of a geometry through a compute shader. Emit looks up the
 * POSITION, NORMAL, TEXCOORD and OBJECTID streams. It stops with DidNotRun when there is no
 * geometry, when disabled or when POSITION is missing. Otherwise it picks a shader variant from
 * what the resource binder requests and what the geometry supplies. It binds the streams, an
 * optional texture, a linear-clamp sampler and, when Randomize is set, a table of 65536 random
 * values built once in the constructor. It then dispatches either one thread per vertex or
 * FixedEmitCount threads, and the Static result reports that count and the attributes written.
 */
using System;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Maths.Generators;
using SharpDX;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    public class GeometryEmitter : IParticleEmitter, IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        public bool Enabled;

        #region Properties

        /// <summary>
        ///     Specifies the ID of this emitter.
        /// </summary>
        public int EmitterID;

        /// <summary>
        /// All emits one particle per vertex of the first vertex buffer; Fixed emits FixedEmitCount
        /// regardless of the vertex count.
        /// </summary>
        public EmitMode Mode = EmitMode.All;

        public int FixedEmitCount = 0;

        public int Seed = 0;

        /// <summary>
        /// Selects the randomized shader variant and binds the offset table at read slot 4.
        /// </summary>
        public bool Randomize = false;

        /// <summary>
        ///     The geometry to stream from.
        /// </summary>
        public Geometry Geometry;

        /// <summary>
        /// Used for color only when color is requested and the geometry has a TEXCOORD stream.
        /// </summary>
        public Texture2dReadView InputTexture;


        public Matrix Transform;
        public Color4 BaseColor;

        public Vector3 VelocityScale;

        #endregion


        private GeometryEmitterShaders shaders;

        private data bufferData;
        private DynamicConstantBuffer cbuffer;

        public string Name { get { return "Geometry"; } }

        public GeometryEmitter(Direct3D11GraphicsDevice graphicsDevice)
        {
            Enabled = true;
            Transform = Matrix.Identity;
            BaseColor = (Color4)Color.White;
            VelocityScale = Vector3.One;
            this.graphicsDevice = graphicsDevice;
            shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<GeometryEmitterShaders>();
            cbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<data>();

            // OffsetCount random values are generated once per emitter; RandomCount tells the
            // shader how many there are.
            uint[] randomElements = RandomGenerator.GenerateUInt(OffsetCount, 0, 0, int.MaxValue);
            using (var vertexBuffer = graphicsDevice.ResourceFactory.CreateImmutableStructuredBuffer(randomElements, OffsetCount))
                offsetBufferView = vertexBuffer.AcquireReadView();
        }

        public ParticleEmitterResult Emit(Direct3D11GraphicsContext graphicsContext, ParticleEmitterContext emitterContext)
        {
            if (Geometry == null || !Enabled) return ParticleEmitterResult.DidNotRun();

            bufferData.Transform = Matrix.Transpose(Transform);
            bufferData.BaseColor = BaseColor;
            bufferData.VelocityScale = VelocityScale;

            // Only the first vertex buffer's count is used, both for the constant buffer and for
            // the All mode emit count.
            bufferData.VertexCount = Geometry.VertexBuffers[0].VertexCountView.VertexCount;

            bufferData.EmitterID = EmitterID;
            bufferData.Seed = Seed;
            bufferData.RandomCount = OffsetCount;

            RawBufferReadView vertexPrimitiveView;
            // POSITION is the only required stream; the others only steer the shader variant and
            // attribute flags.
            var hasPrimitives = Geometry.TryGetReadView("POSITION", out vertexPrimitiveView);

            RawBufferReadView normalsView;
            var hasNormals = Geometry.TryGetReadView("NORMAL", out normalsView);

            RawBufferReadView texCoordsView;
            var hasTexCoords = Geometry.TryGetReadView("TEXCOORD", out texCoordsView);

            RawBufferReadView objectView;
            var hasGeomId = Geometry.TryGetReadView("OBJECTID", out objectView);

            var withInitPos = emitterContext.ResourceBinder.HasAttribute(ParticleAttribute.InitialPosition);
            var withColor = emitterContext.ResourceBinder.HasAttribute(ParticleAttribute.Color);
            // Normals are written only when both requested and present; GetEmitter receives
            // hasNormals and withNormals separately.
            var withNormals = emitterContext.ResourceBinder.HasAttribute(ParticleAttribute.Normals) && hasNormals;
            var withEmitterId = emitterContext.ResourceBinder.HasAttribute(ParticleAttribute.EmitterID);
            var withCustom = emitterContext.ResourceBinder.HasAttribute(ParticleAttribute.Custom);


            // Checked before anything is bound, so a geometry without positions leaves the context
            // untouched.
            if (!hasPrimitives)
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

            // A custom attribute together with an OBJECTID stream marks the Custom
            // attribute as written.
            if (withCustom && hasGeomId)
                attributes |= ParticleAttribute.Custom;



            // Texture sampling needs three things: color output, a TEXCOORD stream and a non-null
            // InputTexture.
            var useTexture = false;
            if (withColor)
                useTexture = hasTexCoords && (InputTexture != null);


            var shader = shaders.GetEmitter(withInitPos, withColor, hasNormals, withNormals, useTexture, withEmitterId, Randomize);
            graphicsContext.SetComputeState(shader);

            // The write binding is opened before the read bindings and closed only after they are
            // detached.
            var writeBind = emitterContext.ResourceBinder.BindForWrite(graphicsContext, attributes);
            graphicsContext.WriteConstantBuffer(cbuffer, ref bufferData);
            graphicsContext.ResourceBindings.AttachConstantBuffer(cbuffer, 0);
            graphicsContext.ResourceBindings.AttachBufferReadView(vertexPrimitiveView, 0);
            graphicsContext.ResourceBindings.AttachBufferReadView(normalsView, 1);
            graphicsContext.ResourceBindings.AttachBufferReadView(texCoordsView, 2);
            graphicsContext.ResourceBindings.AttachBufferReadView(objectView, 5);
            graphicsContext.ResourceBindings.AttachTextureReadView(InputTexture, 3);
            graphicsContext.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearClamp), 0);
            if (Randomize)
                graphicsContext.ResourceBindings.AttachBufferReadView(offsetBufferView, 4);

            // In All mode, 5000 vertices give 5000 particles; in Fixed mode with FixedEmitCount
            // 256, 256 particles are emitted even if the mesh has fewer vertices.
            int EmitCount = Mode == EmitMode.All ? bufferData.VertexCount : FixedEmitCount;

            graphicsContext.DispatchX(EmitCount, 128);
            // Clears the six read slots bound above (0 to 5) so these views stay unbound once Emit
            // returns.
            graphicsContext.ResourceBindings.DetachResourceReadViews(0, 6);
            writeBind.Dispose();

            return ParticleEmitterResult.Static((uint)EmitCount, attributes);
        }

        /// <summary>
        /// Geometry and InputTexture belong to the caller and are not disposed here.
        /// </summary>
        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref cbuffer);
            SeldaVik.Core.Utilities.SafeDispose(ref offsetBufferView);
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
        }

        public enum EmitMode
        {
            All,
            Fixed,
        }

        /// <summary>
        /// 1 &lt;&lt; 16 = 65536 entries in the random offset table.
        /// </summary>
        private const int OffsetCount = (1 << 16);
        StructuredBufferReadView offsetBufferView;

        /// <summary>
        /// Uploaded as raw bytes, so field order and types define the constant-buffer layout the
        /// shader reads.
        /// </summary>
        private struct data
        {
            public Matrix Transform;

            public Color4 BaseColor;

            public int VertexCount;


            public Vector3 VelocityScale;

            public int EmitterID;

            public int Seed;
            public int RandomCount;
        }
    }
}
