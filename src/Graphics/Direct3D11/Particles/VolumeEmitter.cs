/*
 * Emits particles on the GPU from the voxels of a 3D texture. With EmitAll set, a single compute
 * pass writes particles straight from InputTexture, and the count source is the counter of the
 * position view. Otherwise a filter pass, chosen by Comparer, appends passing voxels into two
 * cached per-voxel buffers, and their count is copied into dispatchData.
 * EmitterCountBuilder.Apply, given MaxEmitCount and a write view of dispatchData, then fills that
 * buffer before an indirect dispatch emits from the filtered list. That path returns dispatchData
 * with offset 4 as the count source, and it alone binds the random-offset table built in the
 * constructor.
 */
using System;
using System.Runtime.InteropServices;
using SeldaVik.Core;
using SeldaVik.Core.Maths.Generators;
using SharpDX;
using SharpDX.Direct3D11;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    public class VolumeEmitter : IParticleEmitter, IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;

        /// <summary>
        /// Required: Emit returns DidNotRun while this is null. Its size sets the dispatch extent
        /// and the filter buffer lengths.
        /// </summary>
        public Texture3dReadView InputTexture;
        /// <summary>
        /// Optional; when set, it is bound at t1 and picks the filter variant that reads it.
        /// </summary>
        public Texture3dReadView ColorTexture;
        private VolumeEmitterShaders shaders;
        /// <summary>
        /// Public so callers can set Transform, Color, ReferenceValue and Tolerance; Emit
        /// overwrites only Size, inverseSize and EmitterID.
        /// </summary>
        public filterData cbFilterData;
        /// <summary>
        /// Write-only; the value reaches the shader only when the filtered path writes cbufferEmit.
        /// </summary>
        public int Offset { set { cbEmitData.EmitterOffset = (uint)value; } }
        public bool EmitAll;
        public int EmitterID;
        /// <summary>
        /// Selects the filter shader variant in the filtered path.
        /// </summary>
        public VolumeEmitterShaders.Comparer Comparer;

        private DynamicConstantBuffer cbufferFilter;

        private emitData cbEmitData;

        private DynamicConstantBuffer cbufferEmit;

        /// <summary>
        /// A 20-byte buffer shared by the filtered passes: the filtered count is copied in, the
        /// emitter dispatch reads its three thread-group counts from byte 8, and the returned
        /// result points at byte 4.
        /// </summary>
        private WriteableRawBuffer dispatchData;
        private RawBufferReadView dispatchReadView;
        private RawBufferWriteView dispatchWriteView;

        private StructuredBufferReadView offsetBuffer;

        private EmitterCountBuilder emitCountBuilder;

        public string Name { get { return "Volume"; } }
        public bool Enabled = true;
        /// <summary>
        /// Converted to uint and passed to EmitterCountBuilder.Apply on every filtered Emit.
        /// </summary>
        public int MaxEmitCount = 32;

        public VolumeEmitter(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<VolumeEmitterShaders>();

            cbufferFilter = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<filterData>();

            cbufferEmit = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<emitData>();

            dispatchData = graphicsDevice.ResourceFactory.CreateWriteableRawBuffer(20, new RawBufferBinding(RawBufferReadFlags.ShaderView | RawBufferReadFlags.IndirectArgument,
                                                                                                            RawBufferWriteMode.UnorderedView), null);
            dispatchReadView = dispatchData.AcquireReadView();
            dispatchWriteView = dispatchData.AcquireWriteView();
            emitCountBuilder = new EmitterCountBuilder(graphicsDevice);

            // 1 << 16 = 65,536 random uints are generated once; RandomOffsetCount carries that
            // length to the emitter shader through cbufferEmit.
            cbEmitData.RandomOffsetCount = 1 << 16;
            var randomOffsets = RandomGenerator.GenerateUInt((int)cbEmitData.RandomOffsetCount, 0, 0, 30000000);
            // Only the read view is kept; the using block disposes the buffer object after the
            // view has been acquired.
            using (var offsetBufferImmutable = graphicsDevice.ResourceFactory.CreateImmutableStructuredBuffer<uint>(randomOffsets))
                offsetBuffer = offsetBufferImmutable.AcquireReadView();
        }

        public void Dispose()
        {
            // SafeDispose takes each field by ref; the shader collection is handed back to the
            // factory rather than disposed.
            Utilities.SafeDispose(ref offsetBuffer);
            Utilities.SafeDispose(ref emitCountBuilder);
            Utilities.SafeDispose(ref dispatchData);
            Utilities.SafeDispose(ref dispatchReadView);
            Utilities.SafeDispose(ref dispatchWriteView);
            Utilities.SafeDispose(ref cbufferFilter);
            Utilities.SafeDispose(ref cbufferEmit);
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
        }

        public ParticleEmitterResult Emit(Direct3D11GraphicsContext graphicsContext, ParticleEmitterContext emitterContext)
        {
            // The particle layout must include Color. Without it, while disabled, or with no input
            // texture, the emitter reports DidNotRun.
            if (InputTexture == null || !Enabled || !emitterContext.ResourceBinder.HasAttribute(ParticleAttribute.Color))
                return ParticleEmitterResult.DidNotRun();

            var useInitialPosition = emitterContext.ResourceBinder.HasAttribute(ParticleAttribute.InitialPosition);
            var useEmitterID = emitterContext.ResourceBinder.HasAttribute(ParticleAttribute.EmitterID);

            // Position, Velocity and Color are always written; InitialPosition and EmitterID are
            // added only when the binder has them, and the shader variants are chosen to match.
            var particleAttributes = ParticleAttribute.Position | ParticleAttribute.Velocity | ParticleAttribute.Color;
            if (useInitialPosition)
                particleAttributes |= ParticleAttribute.InitialPosition;
            if (useEmitterID)
                particleAttributes |= ParticleAttribute.EmitterID;

            // Direct path with no filtering or intermediate buffers; the reciprocals are computed
            // on the CPU, so a zero dimension yields infinity.
            if (EmitAll)
            {
                cbFilterData.Size = InputTexture.Size;
                cbFilterData.inverseSize.X = 1.0f / cbFilterData.Size.X;
                cbFilterData.inverseSize.Y = 1.0f / cbFilterData.Size.Y;
                cbFilterData.inverseSize.Z = 1.0f / cbFilterData.Size.Z;
                cbFilterData.EmitterID = EmitterID;
                graphicsContext.WriteConstantBuffer(cbufferFilter, ref cbFilterData);

                graphicsContext.ResourceBindings.AttachConstantBuffer(cbufferFilter, 0, ResourceBindingStageFlags.Compute);           
                
                graphicsContext.ResourceBindings.AttachTextureReadView(InputTexture, 0, ResourceBindingStageFlags.Compute);

                graphicsContext.SetComputeState(shaders.GetDirectEmitter(useInitialPosition, useEmitterID, true));
                // BindForWrite comes after the compute state is set and before the dispatch; its
                // Disposable is disposed once the dispatch has been recorded.
                var emitResult = emitterContext.ResourceBinder.BindForWrite(graphicsContext, particleAttributes);
                graphicsContext.DispatchXYZ(InputTexture.Size, new Int3(8, 8, 8));

                graphicsContext.ResourceBindings.DetachResourceReadViews(0, 1, ResourceBindingStageFlags.Compute);
                emitResult.Disposable.Dispose();
                // The count is taken from the counter on the position view, not from a CPU number.
                return emitterContext.ResourceBinder.GetPositionViewCounterEmitResult(particleAttributes);
            }

            // Both buffers are locked from the resource cache with one element per voxel, enough
            // if every voxel passes; a 64×64×64 texture gives 262,144 elements. The entry buffer
            // has 12-byte elements and a counter, and the data buffer has 16-byte elements.
            var filterBufferEntry = graphicsDevice.ResourceCache.LockWriteableStructuredBuffer(new WriteableStructuredBufferDesc()
            {
                ElementCount = InputTexture.Size.X * InputTexture.Size.Y * InputTexture.Size.Z,
                ElementSize = 3 * sizeof(float),
                WriteViewOption = StructuredBufferWriteViewOption.Counter
            });
            var filterBufferData = graphicsDevice.ResourceCache.LockWriteableStructuredBuffer(new WriteableStructuredBufferDesc()
            {
                ElementCount = InputTexture.Size.X * InputTexture.Size.Y * InputTexture.Size.Z,
                ElementSize = 3 * sizeof(float) + sizeof(float)
            });

            // Set cbuffers - Emit
            cbEmitData.EmitterID = EmitterID;

            // Set Filter
            cbFilterData.Size = InputTexture.Size;
            cbFilterData.inverseSize.X = 1.0f / cbFilterData.Size.X;
            cbFilterData.inverseSize.Y = 1.0f / cbFilterData.Size.Y;
            cbFilterData.inverseSize.Z = 1.0f / cbFilterData.Size.Z;
            cbFilterData.EmitterID = EmitterID;
            // Both constant buffers are written before any pass runs; cbEmitData also carries
            // Offset and RandomOffsetCount.
            graphicsContext.WriteConstantBuffer(cbufferFilter, ref cbFilterData);
            graphicsContext.WriteConstantBuffer(cbufferEmit, ref cbEmitData);

            graphicsContext.ResourceBindings.AttachConstantBuffer(cbufferFilter, 0, ResourceBindingStageFlags.Compute);
            
            graphicsContext.ResourceBindings.AttachTextureReadView(InputTexture, 0, ResourceBindingStageFlags.Compute);
            if (ColorTexture != null)
                graphicsContext.ResourceBindings.AttachTextureReadView(ColorTexture, 1, ResourceBindingStageFlags.Compute);

            // Entry buffer at u0 and data buffer at u1; CopyStructureCount later reads the counter
            // that the filter pass leaves on u0.
            graphicsContext.ResourceBindings.AttachBufferWriteViewCompute(filterBufferEntry.Resource.WriteView, 0);
            graphicsContext.ResourceBindings.AttachBufferWriteViewCompute(filterBufferData.Resource.WriteView, 1);

            graphicsContext.SetComputeState(shaders.GetFilter(Comparer, ColorTexture != null));
            graphicsContext.DispatchXYZ(InputTexture.Size, new Int3(8, 8, 8));
            graphicsContext.ResourceBindings.DetachComputeResourceWriteView(0);
            graphicsContext.ResourceBindings.DetachComputeResourceWriteView(1);

            // Copies the number of voxels that passed the filter into dispatchData, before Apply
            // runs and before the indirect dispatch.
            graphicsContext.CopyStructureCount(filterBufferEntry.Resource.WriteView, dispatchData);


            graphicsContext.SetComputeState(shaders.GetEmitCountBuilder());
            // Apply receives the write view of the same buffer the indirect dispatch takes its
            // arguments from, so it must run between the count copy and that dispatch.
            emitCountBuilder.Apply(graphicsContext, (uint)MaxEmitCount, 1.0f, 128, dispatchWriteView);
            var emitResult2 = emitterContext.ResourceBinder.BindForWrite(graphicsContext, particleAttributes);

            graphicsContext.ResourceBindings.AttachConstantBuffer(cbufferEmit, 0, ResourceBindingStageFlags.Compute);
            // Emitter inputs: dispatchData at t0, filtered entries at t1, their data at t2 and the
            // random offsets at t3.
            graphicsContext.ResourceBindings.AttachBufferReadView(dispatchReadView, 0, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.AttachBufferReadView(filterBufferEntry.Resource.ReadView, 1, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.AttachBufferReadView(filterBufferData.Resource.ReadView, 2, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.AttachBufferReadView(offsetBuffer, 3, ResourceBindingStageFlags.Compute);
            graphicsContext.SetComputeState(shaders.GetEmitter(useInitialPosition, useEmitterID));
            // The thread-group counts come from bytes 8–19 of dispatchData, so the CPU never sees
            // how many particles were emitted.
            graphicsContext.DispatchIndirect(dispatchData, 2 * sizeof(int));
            // Detaching t0–t3 releases dispatchData and the filter buffers before the buffers are
            // unlocked back into the cache.
            graphicsContext.ResourceBindings.DetachResourceReadViews(0, 4, ResourceBindingStageFlags.Compute);

            filterBufferData.Unlock();
            filterBufferEntry.Unlock();
            emitResult2.Disposable.Dispose();
            // The count source is the uint at byte 4 of dispatchData.
            return ParticleEmitterResult.Buffer(dispatchData, 4, particleAttributes);
        }

        /// <summary>
        /// Sequential layout; field order is the constant-buffer contents the filter and direct
        /// emitter shaders receive.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct filterData
        {
            public Matrix Transform;
            public Color4 Color;
            public Int3 Size;
            public float ReferenceValue;
            public Vector3 inverseSize;
            public float Tolerance;
            public int EmitterID;
        }

        /// <summary>
        /// Sequential layout written to cbufferEmit for the filtered emitter shader.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct emitData
        {
            public uint EmitterOffset;
            public Vector3 defaultVelocity;
            public Color4 defaultColor;
            public float defaultSize;
            public int EmitterID;
            public uint RandomOffsetCount;
        }
    }
}
