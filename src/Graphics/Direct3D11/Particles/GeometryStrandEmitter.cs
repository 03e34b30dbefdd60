/*
 * Grows strands of particles out of a mesh's vertices with a compute shader. Emit fills the
 * constant buffer from the public fields and the geometry's vertex count, requires normal and
 * position streams, builds the attribute mask from what the destination buffers carry, and picks
 * either a texture-fetching or a plain shader variant. One thread runs per vertex, or
 * FixedEmitCount threads run in Fixed mode, and each thread counts for StrandResolution particles
 * in the reported total. A table of random offsets is built once in the constructor and is bound
 * only when Randomize is set.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Maths.Generators;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.Multimedia;
using SharpDX.Win32;
using Buffer = SharpDX.Direct3D11.Buffer;
using Device = SharpDX.Direct3D11.Device;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    public class GeometryStrandEmitter : IParticleEmitter, IDisposable
    {
        Direct3D11GraphicsDevice graphicsDevice;

        /// <summary>
        /// All dispatches one thread per geometry vertex; Fixed dispatches FixedEmitCount threads
        /// instead.
        /// </summary>
        public enum EmitMode
        {
            All,
            Fixed

        }

        public bool Enabled = true;
        public int EmitterID;
        public EmitMode Mode;
        public int FixedEmitCount;
        public int Seed;
        public bool Randomize;
        public float StrandDistance;
        /// <summary>
        /// Multiplies the reported particle count, since each dispatched thread accounts for this
        /// many particles.
        /// </summary>
        public int StrandResolution;

        public float directionToNormal;
        public Vector3 fixedDirection;






        public string Name { get { return "Geometry Strand"; } }

        public Geometry Geometry;

        public Texture2dReadView InputTexture;

        public Matrix Transform = Matrix.Identity;

        public Color4 BaseColor = (Color4)Color.White;

        public bool Pin;

        GeometryStrandEmitterShaders shaders;


        data bufferData;
        DynamicConstantBuffer cbuffer;


        /// <summary>
        /// Uploaded as-is, so field order and sizes are the constant buffer layout; Pin is sent as
        /// 0 or 1.
        /// </summary>
        struct data
        {
            public Matrix Transform;
            public Color4 BaseColor;
            public int StrandResolution;
            public float StrandDistance;
            public int VertexCount;
            public int EmitterID;
            public int Seed;
            public int RandomCount;
            public int Pin;
            public float directionToNormal;

            public Vector3 fixedDirection;


        }

        public GeometryStrandEmitter(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;

            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<GeometryStrandEmitterShaders>(SchaderCollectionStorage.Default);

            this.cbuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<data>();


            // The offset table is filled once here with OffsetCount values, and its size is also
            // sent to the shader as RandomCount.
            var randomOffsets = RandomGenerator.GenerateUInt(OffsetCount, 0);

            // The buffer object is disposed at the end of the using block; only the read view
            // acquired from it is kept, and Dispose releases that view.
            using (var buffer = graphicsDevice.ResourceFactory.CreateImmutableStructuredBuffer<uint>(randomOffsets, OffsetCount))
            {
                this.offsetBufferView = buffer.AcquireReadView();
            }
        }

        const int OffsetCount = 65536;
        StructuredBufferReadView offsetBufferView;

        public void Dispose()
        {
            Utilities.SafeDispose(ref this.offsetBufferView);
            Utilities.SafeDispose(ref this.cbuffer);
            this.graphicsDevice.ShaderCollectionFactory.Release(this.shaders);
        }

        public ParticleEmitterResult Emit(Direct3D11GraphicsContext graphicsContext, ParticleEmitterContext emitterContext)
        {
            if (this.Geometry == null || !this.Enabled)
            {
                return ParticleEmitterResult.DidNotRun();
            }

            bufferData.Transform = Matrix.Transpose(this.Transform);
            bufferData.BaseColor = this.BaseColor;

            // Re-read from the geometry on every emit; in All mode this value is also the thread
            // count.
            bufferData.VertexCount = this.Geometry.ReadVertexCountDebug(graphicsContext);

            bufferData.EmitterID = this.EmitterID;

            bufferData.Seed = this.Seed;
            bufferData.RandomCount = OffsetCount;
            bufferData.StrandDistance = this.StrandDistance;

            bufferData.StrandResolution = this.StrandResolution;

            bufferData.Pin = this.Pin ? 1 : 0;

            bufferData.fixedDirection = this.fixedDirection;
            bufferData.directionToNormal = this.directionToNormal;

            RawBufferReadView positionView;
            bool hasPosition = this.Geometry.TryGetReadView("POSITION", out positionView);
            RawBufferReadView normalView;
            bool hasNormal = this.Geometry.TryGetReadView("NORMAL", out normalView);
            // Without normals nothing runs; because this check comes before the position check,
            // the hasNormal term in destHasNormal is always true when that line is reached.
            if (!hasNormal)
                return ParticleEmitterResult.DidNotRun();
            RawBufferReadView uvView;
            bool hasUV = this.Geometry.TryGetReadView("TEXCOORD", out uvView);


            bool destHasPosition = emitterContext.ResourceBinder.HasAttribute(ParticleAttribute.InitialPosition);
            bool destHasEmitterID = emitterContext.ResourceBinder.HasAttribute(ParticleAttribute.EmitterID);
            bool destHasColor = emitterContext.ResourceBinder.HasAttribute(ParticleAttribute.Color);

            bool destHasNormal = emitterContext.ResourceBinder.HasAttribute(ParticleAttribute.Normals) && hasNormal;
            bool destHasMass = emitterContext.ResourceBinder.HasAttribute(ParticleAttribute.Mass);


            if ((!hasPosition))
            {
                return ParticleEmitterResult.DidNotRun();
            }

            ParticleAttribute attr = ParticleAttribute.Position | ParticleAttribute.Velocity;

            if (destHasColor)
                attr |= ParticleAttribute.Color;

            if (destHasNormal)
                attr |= ParticleAttribute.Normals;

            if (destHasEmitterID)
                attr |= ParticleAttribute.EmitterID;

            if (destHasMass)
                attr |= ParticleAttribute.Mass;


            bool enableTexture = false;
            if (destHasColor)
            {
                enableTexture = hasUV && (this.InputTexture != null);
            }

            ComputeShaderResource pipeline;

            // The texture variant takes no color flag because it is chosen only when the
            // destination has color.
            if(enableTexture)
                pipeline = this.shaders.GetEmitterFetchTexture(destHasPosition, destHasEmitterID, destHasMass, Randomize);
            else
                pipeline = this.shaders.GetEmitter(destHasPosition, destHasColor, destHasMass, destHasEmitterID, Randomize);



            graphicsContext.SetComputeState(pipeline);
            // Destination buffers are bound for write before the dispatch and released by
            // bind.Dispose after it.
            var bind = emitterContext.ResourceBinder.BindForWrite(graphicsContext, attr);

            graphicsContext.WriteConstantBuffer<data>(cbuffer, ref bufferData);


            graphicsContext.ResourceBindings.AttachConstantBuffer(this.cbuffer, 0, ResourceBindingStageFlags.Compute);

            // Geometry streams take slots 0 to 2 and the input texture takes slot 3, with the
            // linear clamp sampler at sampler slot 0.
            graphicsContext.ResourceBindings.AttachBufferReadView(positionView, 0, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.AttachBufferReadView(normalView, 1, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.AttachBufferReadView(uvView, 2, ResourceBindingStageFlags.Compute);

            graphicsContext.ResourceBindings.AttachTextureReadView(this.InputTexture, 3, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.AttachSampler(this.graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearClamp), 0, ResourceBindingStageFlags.Compute);



            // Slot 4 is bound only when randomizing; the detach below clears slots 0 to 4 either
            // way.
            if (Randomize)
                graphicsContext.ResourceBindings.AttachBufferReadView(this.offsetBufferView, 4, ResourceBindingStageFlags.Compute);

            
            // For example, 1000 vertices in All mode give 1000 threads in groups of 128, and with
            // a StrandResolution of 16 the result reports 16000 particles.
            int threadCount = Mode == EmitMode.All ? bufferData.VertexCount : FixedEmitCount;

            graphicsContext.DispatchX(threadCount, 128);
            graphicsContext.ResourceBindings.DetachResourceReadViews(0, 5, ResourceBindingStageFlags.Compute);

            bind.Dispose();

            return ParticleEmitterResult.Static((uint)(threadCount * StrandResolution), attr);
        }
    }
}
