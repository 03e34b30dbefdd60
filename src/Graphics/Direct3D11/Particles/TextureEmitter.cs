/*
 * Emits particles from the pixels of a texture in three GPU passes. First, a filter shader runs
 * over InputTexture in 16x16 tiles. It writes into a counter-enabled position buffer and a color
 * buffer, both borrowed from the device resource cache and sized to the pixel count. Next,
 * CopyStructureCount moves that counter into a 20-byte raw buffer, and the count-builder shader
 * writes into the same buffer through its write view. Finally, the emit shader is dispatched
 * indirectly from that buffer, reading positions, colors and a fixed table of random offsets.
 * Because the count stays on the GPU, Emit returns the dispatch buffer instead of a number.
 */
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    [ShaderCollection("Particles : texture emitter", SchaderCollectionStorage.PreferIsolated)]
    public class TextureEmitterShaders : System.IDisposable
    {
        [ShaderDescriptor("/fx/particles/emitters//TextureFilter.fx", "CS", ShaderByteCodeType.ComputeShader)]
        private ComputeShaderResource filter;

        [ShaderDescriptor("/fx/particles/emitters//SetEmitterCount.fx", "CS", ShaderByteCodeType.ComputeShader)]
        private ComputeShaderResource setemittercount;

        [ShaderDescriptor("/fx/particles/emitters//UniformBufferEmitter.fx", "CS", ShaderByteCodeType.ComputeShader)]
        [ShaderMacro("PARTICLE_ENABLE_COLOR", "1")]
        [ShaderBoolMacro("PARTICLE_ENABLE_INITIALPOSITION", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("PARTICLE_ENABLE_EMITTERID", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderMacro("COUNT_MODE_RAW", "1")]
        [ShaderMacro("EMIT_COLOR_BUFFER", "1")]
        [ShaderMacro("USE_RANDOM_INDEX", "1")]
        private ComputeShaderResource[] emitter;

        public ComputeShaderResource GetFilter()
        {
            return filter;
        }

        public ComputeShaderResource GetEmitCountBuilder()
        {
            return setemittercount;
        }

        /// <summary>
        /// The index relies on the emitter array being ordered with the EMITTERID macro as the
        /// higher bit and INITIALPOSITION as the lower bit.
        /// </summary>
        public ComputeShaderResource GetEmitter(bool allowInitial, bool emitterID)
        {
            int index = 0; // !emitterId && !initial => index 0

            if(emitterID)
                index += 2; // !initial && emitterId => index 2

            if(allowInitial)
                index += 1; // initial && emitterId => index 3, initial && !emitterId => index 1

            return emitter[index];
        }

        /// <summary>
        /// TextureEmitter never calls this itself; it hands the collection back to the shader
        /// collection factory, which owns disposal.
        /// </summary>
        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDisposeAll(emitter);
            SeldaVik.Core.Utilities.SafeDispose(ref filter);
            SeldaVik.Core.Utilities.SafeDispose(ref setemittercount);
        }
    }

    /// <summary>
    /// InputTexture, cbFilterData, EmitterID, MaxEmitCount and Offset are set by the caller.
    /// EmitterID is copied into the emit constants on every Emit, while Offset writes into them
    /// immediately.
    /// </summary>
    public class TextureEmitter : IParticleEmitter, System.IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;

        public Texture2dReadView InputTexture;
        private TextureEmitterShaders shaders;

        public filterData cbFilterData;
        public int EmitterID;
        /// <summary>
        /// Write-only. The int is cast to uint, so -1 is stored as 4294967295.
        /// </summary>
        public int Offset
        {
            set  { cbEmitData.EmitterOffset = (uint) value; }
        }

        private DynamicConstantBuffer cbufferFilter;

        private emitData cbEmitData;
        private DynamicConstantBuffer cbufferEmit;

        private WriteableRawBuffer dispatchData;
        private RawBufferReadView dispatchReadView;
        private RawBufferWriteView dispatchWriteView;

        private StructuredBufferReadView offsetBuffer;

        private EmitterCountBuilder emitCountBuilder;

        public string Name { get { return "Texture";} }
        public bool Enabled = true;
        /// <summary>
        /// Passed to the count builder as its first argument on every Emit.
        /// </summary>
        public int MaxEmitCount = 32;

        public TextureEmitter(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<TextureEmitterShaders>();

            //those cbuffer are volatile ( use frequently )
            cbufferFilter = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<filterData>();
            cbufferEmit = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<emitData>();

            //create readWrite dispatch buffer
            dispatchData = graphicsDevice.ResourceFactory.CreateWriteableRawBuffer(5*4,
                new RawBufferBinding(RawBufferReadFlags.IndirectArgument | RawBufferReadFlags.ShaderView, RawBufferWriteMode.UnorderedView));

            // The 20-byte buffer (5*4) has three uses. CopyStructureCount writes the counter at
            // byte 0, and the count builder writes through the write view. DispatchIndirect then
            // reads three uints from bytes 8 to 19, which is why the buffer needs the
            // IndirectArgument flag. The ShaderView flag lets the emit pass read it at slot 0.
            dispatchReadView = dispatchData.AcquireReadView();
            dispatchWriteView = dispatchData.AcquireWriteView();

            emitCountBuilder = new EmitterCountBuilder(graphicsDevice);

            //create immutable StructuredBuffer for random offset in pool
            cbEmitData.RandomOffsetCount = 65536;
            // The table size is stored in cbEmitData first, so the constant matches the buffer
            // length. The buffer object is dropped after the using statement and only its read
            // view is kept.
            var offsetDatas = SeldaVik.Core.Maths.Generators.RandomGenerator.GenerateUInt((int)cbEmitData.RandomOffsetCount, 0, 0, 30000000);

            using (var offsetStructuredBuffer = graphicsDevice.ResourceFactory.CreateImmutableStructuredBuffer<uint>(offsetDatas, offsetDatas.Length))
                offsetBuffer = offsetStructuredBuffer.AcquireReadView();
        }

        /// <summary>
        /// Frees everything the constructor created. Pooled buffers are not handled here because
        /// Emit unlocks them before returning.
        /// </summary>
        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref offsetBuffer);
            SeldaVik.Core.Utilities.SafeDispose(ref emitCountBuilder);
            SeldaVik.Core.Utilities.SafeDispose(ref dispatchData);
            SeldaVik.Core.Utilities.SafeDispose(ref dispatchReadView);
            SeldaVik.Core.Utilities.SafeDispose(ref dispatchWriteView);
            SeldaVik.Core.Utilities.SafeDispose(ref cbufferFilter);
            SeldaVik.Core.Utilities.SafeDispose(ref cbufferEmit);

            graphicsDevice.ShaderCollectionFactory.Release(shaders);
        }

        public ParticleEmitterResult Emit(Direct3D11GraphicsContext graphicsContext, ParticleEmitterContext emitterContext)
        {
            // Color is required because every emitter variant writes color. Without it, without a
            // texture, or when disabled, nothing runs.
            if (InputTexture == null || !Enabled || !emitterContext.ResourceBinder.HasAttribute(ParticleAttribute.Color))
            { return ParticleEmitterResult.DidNotRun(); }

            bool allowInitialPosition = emitterContext.ResourceBinder.HasAttribute(ParticleAttribute.InitialPosition);
            bool allowEmitterId = emitterContext.ResourceBinder.HasAttribute(ParticleAttribute.EmitterID);


            //use resource pool to store our intermediate result
            var cacheResource = graphicsDevice.ResourceCache;

            // Pooled buffers hold one entry per pixel; for example, a 256x128 texture gives 32768
            // elements of 12 bytes. The Counter option gives the position buffer the hidden count
            // that CopyStructureCount reads later.
            var bufferDescription = new WriteableStructuredBufferDesc()
            {
                ElementCount = InputTexture.Size.Width * InputTexture.Size.Height,
                ElementSize = 3 * 4,
                WriteViewOption = StructuredBufferWriteViewOption.Counter,
            };

            var bufferEntry_position = cacheResource.LockWriteableStructuredBuffer(bufferDescription);

            // Colors use 16-byte elements and no counter; only the position buffer's counter is
            // copied into the dispatch buffer.
            bufferDescription = new WriteableStructuredBufferDesc()
            {
                ElementCount = InputTexture.Size.Width * InputTexture.Size.Height,
                ElementSize = 4 * 4,
                WriteViewOption = StructuredBufferWriteViewOption.Default,
            };

            var bufferEntry_color = cacheResource.LockWriteableStructuredBuffer(bufferDescription);

            //update cbuffer param
            cbEmitData.EmitterID = this.EmitterID;
            // Both constant blocks are written up front, before either pass binds them.
            graphicsContext.WriteConstantBuffer(cbufferFilter, ref cbFilterData);
            graphicsContext.WriteConstantBuffer(cbufferEmit, ref cbEmitData);


            // Filter pass bindings: filter constants at slot 0, the texture at read slot 0, and
            // positions and colors at write slots 0 and 1.
            graphicsContext.ResourceBindings.AttachConstantBuffer(cbufferFilter, 0, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.AttachTextureReadView(InputTexture, 0, ResourceBindingStageFlags.Compute);

            graphicsContext.ResourceBindings.AttachBufferWriteViewCompute(bufferEntry_position.Resource.WriteView, 0);
            graphicsContext.ResourceBindings.AttachBufferWriteViewCompute(bufferEntry_color.Resource.WriteView, 1);

            //filter by color
            graphicsContext.SetComputeState(shaders.GetFilter());
            graphicsContext.DispatchXY(InputTexture.Size, new Size2(16, 16));
            // Write views are detached so the same buffers can be bound as read views in the emit
            // pass; Direct3D 11 does not allow a resource to be bound for reading and writing at
            // the same time.
            graphicsContext.ResourceBindings.DetachComputeResourceWriteView(0);
            graphicsContext.ResourceBindings.DetachComputeResourceWriteView(1);

            ///get emitted particle, bind dispatch buffer
            graphicsContext.CopyStructureCount(bufferEntry_position.Resource.WriteView, dispatchData, 0);
            // The count-builder shader is made current before Apply, which receives MaxEmitCount,
            // 1, 128 and the dispatch buffer's write view.
            graphicsContext.SetComputeState(shaders.GetEmitCountBuilder());

            emitCountBuilder.Apply(graphicsContext, (uint)MaxEmitCount, 1, 128, dispatchWriteView); //size must be same than SetEmitterCount.fx dispatch value

            // The written set always includes Color, matching the emitter variants, which are all
            // built with PARTICLE_ENABLE_COLOR set to 1.
            ParticleAttribute buffers = ParticleAttribute.Position | ParticleAttribute.Velocity | ParticleAttribute.Color;
            if (allowInitialPosition) buffers |= ParticleAttribute.InitialPosition;
            if (allowEmitterId) buffers |= ParticleAttribute.EmitterID;

            var emitBuffers = emitterContext.ResourceBinder.BindForWrite(graphicsContext, buffers);

            graphicsContext.ResourceBindings.AttachConstantBuffer(cbufferEmit, 0, ResourceBindingStageFlags.Compute);
            // Read slot 0 now holds the dispatch buffer, replacing the texture bound for the
            // filter pass.
            graphicsContext.ResourceBindings.AttachBufferReadView(dispatchReadView, 0, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.AttachBufferReadView(bufferEntry_position.Resource.ReadView, 1, ResourceBindingStageFlags.Compute); //position
            graphicsContext.ResourceBindings.AttachBufferReadView(bufferEntry_color.Resource.ReadView, 2, ResourceBindingStageFlags.Compute); //color
            graphicsContext.ResourceBindings.AttachBufferReadView(offsetBuffer, 3, ResourceBindingStageFlags.Compute);

            graphicsContext.SetComputeState(shaders.GetEmitter(allowInitialPosition, allowEmitterId)); //binding for emit
            // The thread group counts come from bytes 8 to 19 of dispatchData, which were filled
            // on the GPU, so the CPU never learns how many particles were emitted.
            graphicsContext.DispatchIndirect(dispatchData, 8); //emit

            //unbind
            graphicsContext.ResourceBindings.DetachResourceReadViews(0, 4, ResourceBindingStageFlags.Compute);

            //release resources
            bufferEntry_color.Unlock();
            // Both pooled buffers return to the cache only after every command that uses them has
            // been recorded.
            bufferEntry_position.Unlock();

            emitBuffers.Dispose();

            // Returns the dispatch buffer and the argument 4 instead of a CPU-side count, unlike
            // the static results of the other emitters.
            return ParticleEmitterResult.Buffer(dispatchData, 4, buffers);
        }

        /// <summary>
        /// Sequential layout keeps the declared field order for the constant buffer copy.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
        public struct emitData
        {
            public uint EmitterOffset;

            public Vector3 defaultVelocity;
            public Color4 defaultColor;
            public float defaultSize;

            public int EmitterID;
            public uint RandomOffsetCount;
        }

        /// <summary>
        /// Filled by the caller through cbFilterData and copied unchanged into the filter constant
        /// buffer on every Emit.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
        public struct filterData
        {
            public Matrix Transform;
            public Color4 ColorWeight;
            public Int4 RegionOfInterest;
            public float MinimumRefValue;
            public float MaximumRefValue;
        }
    }
}
