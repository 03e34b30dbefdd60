/*
 * Spawns GPU particles from a 2D texture of world positions in three compute steps per Emit call.
 * A filter pass visits every pixel, appends the ones that pass to a counter-enabled entry buffer
 * and fills a parallel data buffer. The hidden counter is copied into dispatchData and the count
 * builder turns it into indirect dispatch arguments. An emit pass launched from those arguments
 * writes the particle attributes the binder provides. The constant buffers, dispatchData and the
 * random offset table are created once in the constructor, reused on every call and released in
 * Dispose.
 */
using System;
using System.Runtime.InteropServices;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Maths.Generators;
using SharpDX;
using SharpDX.Direct3D11;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    /// <summary>
    /// Spawns particles from a 2D texture of world positions, optionally masked by a filter texture
    /// and coloured by a colour texture.
    /// </summary>
    public class WorldTextureEmitter : IParticleEmitter, IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;

        public Texture2dReadView WorldTexture;
        public Texture2dReadView FilterTexture;
        public Texture2dReadView ColorTexture;
        private DepthEmitterShaders shaders;
        public filterData cbFilterData;
        /// <summary>
        /// Write-only; the value lands in cbEmitData and reaches the GPU the next time Emit uploads
        /// that struct.
        /// </summary>
        public int Offset { set { cbEmitData.EmitterOffset = (uint)value; } }
        public int EmitterID;
        /// <summary>
        /// Only read in Emit, where a local copy is replaced by None when there is no filter
        /// texture, so the field itself keeps its value.
        /// </summary>
        public DepthEmitterShaders.MaskComparer Comparer;

        private DynamicConstantBuffer cbufferFilter;

        /// <summary>
        /// Kept across calls; this class writes only EmitterOffset, EmitterID and RandomOffsetCount
        /// into it, and the whole struct is uploaded on each Emit.
        /// </summary>
        private emitData cbEmitData;

        private DynamicConstantBuffer cbufferEmit;

        /// <summary>
        /// 20 bytes hold five uints: the copied structure count at byte 0, the value reported as
        /// the emit count at byte 4, and three thread-group counts at bytes 8 to 20.
        /// </summary>
        private WriteableRawBuffer dispatchData;
        private RawBufferReadView dispatchReadView;
        private RawBufferWriteView dispatchWriteView;

        private StructuredBufferReadView offsetBuffer;

        private EmitterCountBuilder emitCountBuilder;

        public string Name { get { return "World Texture"; } }
        public bool Enabled = true;
        /// <summary>
        /// Per-frame cap passed to the count builder as uint, so a negative value would wrap to a
        /// large unsigned number.
        /// </summary>
        public int MaxEmitCount = 32;
        /// <summary>
        /// Passed to the count builder to scale how many of the filtered pixels become particles;
        /// 1.0 emits all of them.
        /// </summary>
        public float EmitCoverage = 1.0f; //1.0 all pixel that fullfill conditions will become particles.

        public WorldTextureEmitter(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<DepthEmitterShaders>();

            cbufferFilter = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<filterData>();

            cbufferEmit = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<emitData>();

            // Same layout as the volume emitter: structure count at offset 0, indirect dispatch
            // arguments from offset 8.
            dispatchData = graphicsDevice.ResourceFactory.CreateWriteableRawBuffer(20, new RawBufferBinding(RawBufferReadFlags.ShaderView | RawBufferReadFlags.IndirectArgument,
                                                                                                            RawBufferWriteMode.UnorderedView), null);
            dispatchReadView = dispatchData.AcquireReadView();
            dispatchWriteView = dispatchData.AcquireWriteView();
            emitCountBuilder = new EmitterCountBuilder(graphicsDevice);

            // The table size is also stored in the emit constant buffer so the emit shader can
            // index the 65536 offsets.
            cbEmitData.RandomOffsetCount = 1 << 16;
            var randomOffsets = RandomGenerator.GenerateUInt((int)cbEmitData.RandomOffsetCount, 0, 0, 30000000);
            // The immutable buffer is disposed when the using block ends, leaving only the
            // acquired read view, which Dispose releases.
            using (var offsetBufferImmutable = graphicsDevice.ResourceFactory.CreateImmutableStructuredBuffer<uint>(randomOffsets))
                offsetBuffer = offsetBufferImmutable.AcquireReadView();
        }

        public ParticleEmitterResult Emit(Direct3D11GraphicsContext graphicsContext, ParticleEmitterContext emitterContext)
        {
            // Returning DidNotRun here means no resource is bound, locked or dispatched; the
            // colour attribute is required even when ColorTexture is null.
            if (WorldTexture == null || !Enabled || !emitterContext.ResourceBinder.HasAttribute(ParticleAttribute.Color))
                return ParticleEmitterResult.DidNotRun();

            var useInitialPosition = emitterContext.ResourceBinder.HasAttribute(ParticleAttribute.InitialPosition);
            var useEmitterID = emitterContext.ResourceBinder.HasAttribute(ParticleAttribute.EmitterID);

            var useColors = ColorTexture != null;
            var comparer = Comparer;
            var useFilterAlpha = false;
            // Without a filter texture the mask comparison is turned off; a single-channel 8-bit
            // mask selects the alpha-based filter variant.
            if (FilterTexture == null)
                comparer = DepthEmitterShaders.MaskComparer.None;
            else if (FilterTexture.Format == SharpDX.DXGI.Format.R8_UNorm)
                useFilterAlpha = true; 
            
            // Worst case of one entry per pixel, e.g. 1920x1080 gives 2,073,600 entries of 12
            // bytes; the counter records how many were actually appended.
            var filterBufferEntry = graphicsDevice.ResourceCache.LockWriteableStructuredBuffer(new WriteableStructuredBufferDesc()
            {
                ElementCount = WorldTexture.Size.Width * WorldTexture.Size.Height,
                ElementSize =  3 * sizeof(float),
                WriteViewOption = StructuredBufferWriteViewOption.Counter
            });
            // Sixteen bytes per pixel, same element count as the entry buffer; both are locked
            // from the cache on each call and returned after the emit dispatch.
            var filterBufferData = graphicsDevice.ResourceCache.LockWriteableStructuredBuffer(new WriteableStructuredBufferDesc()
            {
                ElementCount = WorldTexture.Size.Width * WorldTexture.Size.Height,
                ElementSize = 3 * sizeof(float) + sizeof(float) 
            });

            // Set cbuffers - Emit
            cbEmitData.EmitterID = EmitterID;

            // cbFilterData is uploaded exactly as the caller set it; unlike the volume emitter,
            // nothing is derived from the texture here.
            graphicsContext.WriteConstantBuffer(cbufferFilter, ref cbFilterData);
            // Uploaded every call so changes to Offset or EmitterID take effect this frame.
            graphicsContext.WriteConstantBuffer(cbufferEmit, ref cbEmitData);

            graphicsContext.ResourceBindings.AttachConstantBuffer(cbufferFilter, 0, ResourceBindingStageFlags.Compute);
            
            graphicsContext.ResourceBindings.AttachTextureReadView(WorldTexture, 0, ResourceBindingStageFlags.Compute);
            // Filter and colour textures are bound even when null; the chosen shader variant
            // decides whether the shader reads them.
            graphicsContext.ResourceBindings.AttachTextureReadView(FilterTexture, 2, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.AttachTextureReadView(ColorTexture, 3, ResourceBindingStageFlags.Compute);

            graphicsContext.ResourceBindings.AttachBufferWriteViewCompute(filterBufferEntry.Resource.WriteView, 0);
            graphicsContext.ResourceBindings.AttachBufferWriteViewCompute(filterBufferData.Resource.WriteView, 1);

            // The variant is picked from three inputs: the effective comparer, whether colours are
            // read, and whether the mask is an R8 alpha texture.
            graphicsContext.SetComputeState(shaders.GetFilter(comparer, useColors, useFilterAlpha));
            // One thread per pixel in 16x16 groups, so a 1920x1080 texture runs 120x68 groups.
            graphicsContext.DispatchXY(WorldTexture.Size, new Size2(16, 16));
            // The filter buffers must leave the write slots before the same buffers are bound as
            // read views for the emit pass.
            graphicsContext.ResourceBindings.DetachComputeResourceWriteView(0);
            graphicsContext.ResourceBindings.DetachComputeResourceWriteView(1);

            // The count of pixels that passed the filter goes to offset 0 of dispatchData for the
            // count builder to read.
            graphicsContext.CopyStructureCount(filterBufferEntry.Resource.WriteView, dispatchData);


            graphicsContext.SetComputeState(shaders.GetEmitCountBuilder());
            // The builder reads the count at byte 0 and writes group counts through
            // dispatchWriteView, using MaxEmitCount, EmitCoverage and 128 threads per group.
            emitCountBuilder.Apply(graphicsContext, (uint)MaxEmitCount, EmitCoverage, 128, dispatchWriteView);

            // Built after the count builder runs; only BindForWrite and the returned result depend
            // on it.
            var particleAttributes = ParticleAttribute.Position | ParticleAttribute.Velocity | ParticleAttribute.Color;
           if (useInitialPosition)
                particleAttributes |= ParticleAttribute.InitialPosition;
            if (useEmitterID)
                particleAttributes |= ParticleAttribute.EmitterID;

            // The returned disposable holds the particle write bindings and is released only after
            // the emit dispatch has been recorded.
            var emitResult = emitterContext.ResourceBinder.BindForWrite(graphicsContext, particleAttributes);

            graphicsContext.ResourceBindings.AttachConstantBuffer(cbufferEmit, 0, ResourceBindingStageFlags.Compute);
            // Slot 0 lets the emit shader read dispatchData, including the filtered count, while
            // it runs from the same buffer's arguments.
            graphicsContext.ResourceBindings.AttachBufferReadView(dispatchReadView, 0, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.AttachBufferReadView(filterBufferEntry.Resource.ReadView, 1, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.AttachBufferReadView(filterBufferData.Resource.ReadView, 2, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.AttachBufferReadView(offsetBuffer, 3, ResourceBindingStageFlags.Compute);
            graphicsContext.SetComputeState(shaders.GetEmitter(useInitialPosition, useEmitterID));
            // Indirect dispatch whose group counts start at byte 8 of dispatchData.
            graphicsContext.DispatchIndirect(dispatchData, 2 * sizeof(int));
            graphicsContext.ResourceBindings.DetachResourceReadViews(0, 5, ResourceBindingStageFlags.Compute);

            // Unlocking returns both filter buffers to the resource cache for reuse by later
            // calls.
            filterBufferData.Unlock();
            filterBufferEntry.Unlock();
            emitResult.Disposable.Dispose();

            // Reports byte 4 of dispatchData as the emitted count, the buffer-and-offset form
            // HandleBuffer accepts.
            return ParticleEmitterResult.Buffer(dispatchData, 4, particleAttributes);
        }

        /// <summary>
        /// Releases the views, buffers and count builder, then hands the shader collection back to
        /// the factory that created it.
        /// </summary>
        public void Dispose()
        {
            Utilities.SafeDispose(ref offsetBuffer);
            Utilities.SafeDispose(ref emitCountBuilder);
            Utilities.SafeDispose(ref dispatchData);
            Utilities.SafeDispose(ref dispatchReadView);
            Utilities.SafeDispose(ref dispatchWriteView);
            Utilities.SafeDispose(ref cbufferFilter);
            Utilities.SafeDispose(ref cbufferEmit);
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
        }

        /// <summary>
        /// Sequential layout must match the shader's constant buffer declaration.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct filterData
        {
            /// <summary>
            /// Two 64-byte matrices followed by four 16-byte rows give a 192-byte struct, a
            /// multiple of the 16-byte constant register size.
            /// </summary>
            public Matrix Transform;
            public Matrix CameraTransform;
            public Color4 Color;
            public Int4 RegionOfInterest;
            /// <summary>
            /// Each Vector3 is followed by a 4-byte scalar so bounds and scalar share one 16-byte
            /// register.
            /// </summary>
            public Vector3 MinimumBounds;
            public uint referenceValue;
            public Vector3 MaximumBounds;
            public float MinAlpha;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct emitData
        {
            /// <summary>
            /// Fields total 44 bytes: EmitterOffset with defaultVelocity fill 16, defaultColor 16,
            /// and the last three scalars 12.
            /// </summary>
            public uint EmitterOffset;
            public Vector3 defaultVelocity;
            public Color4 defaultColor;
            public float defaultSize;
            public int EmitterID;
            public uint RandomOffsetCount;
        }
    }
}
