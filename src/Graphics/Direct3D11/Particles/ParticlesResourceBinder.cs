using System;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    /// <summary>
    /// Binds the views of a set of particle attributes to consecutive slots, in the bit order of
    /// ParticleAttribute. Attributes the store does not hold are skipped and take no slot.
    /// </summary>
    public class ParticlesResourceBinder
    {
        private readonly IParticleDataStore dataStore;

        public ParticlesResourceBinder(IParticleDataStore dataStore)
        {
            this.dataStore = dataStore;
        }

        public IParticleDataStore DataStore => dataStore;

        public bool HasAttribute(ParticleAttribute attribute)
        {
            return dataStore.HasAttribute(attribute);
        }

        public ParticlesReadBinderResult BindForRead(Direct3D11GraphicsContext graphicsContext, ParticleAttribute attributes, int binderSlot = 0)
        {
            int slot = binderSlot;
            for (int bit = 0; bit < 31; bit++)
            {
                var attribute = (ParticleAttribute)(1 << bit);
                if ((attributes & attribute) != 0 && dataStore.HasAttribute(attribute))
                {
                    graphicsContext.ResourceBindings.AttachBufferReadView(dataStore.GetReadView(attribute), slot, ResourceBindingStageFlags.Compute);
                    slot++;
                }
            }
            return new ParticlesReadBinderResult(graphicsContext, binderSlot, slot - binderSlot);
        }

        /// <summary>
        /// The counter of a counted view (the position) starts again from 0, so after an emit pass
        /// it holds the number of particles that pass appended.
        /// </summary>
        public ParticlesWriteBinderResult BindForWrite(Direct3D11GraphicsContext graphicsContext, ParticleAttribute attributes, int binderSlot = 0)
        {
            int slot = binderSlot;
            for (int bit = 0; bit < 31; bit++)
            {
                var attribute = (ParticleAttribute)(1 << bit);
                if ((attributes & attribute) != 0 && dataStore.HasAttribute(attribute))
                {
                    graphicsContext.ResourceBindings.AttachBufferWriteViewCompute(dataStore.GetWriteView(attribute), slot, 0);
                    slot++;
                }
            }
            return new ParticlesWriteBinderResult(graphicsContext, binderSlot, slot - binderSlot);
        }

        public ParticlesBinderResult Bind(Direct3D11GraphicsContext graphicsContext, ParticleAttribute readAttributes, int readStartSlot, ParticleAttribute writeAttributes, int writeStartSlot)
        {
            return new ParticlesBinderResult(
                BindForRead(graphicsContext, readAttributes, readStartSlot),
                BindForWrite(graphicsContext, writeAttributes, writeStartSlot));
        }

        /// <summary>
        /// Binds the write views to the output merger, for emitters that write from a pixel
        /// shader; the frame buffer (and its depth view) must already be pushed.
        /// </summary>
        public void AttachToOutputMerger(Direct3D11GraphicsContext graphicsContext, ParticleAttribute attributes, int startSlot, Texture2dDepthView depthView)
        {
            int slot = startSlot;
            for (int bit = 0; bit < 31; bit++)
            {
                var attribute = (ParticleAttribute)(1 << bit);
                if ((attributes & attribute) != 0 && dataStore.HasAttribute(attribute))
                {
                    graphicsContext.ResourceBindings.AttachBufferWriteViewToOutputMerger(dataStore.GetWriteView(attribute), slot, 0);
                    slot++;
                }
            }
        }

        public ParticleEmitterResult GetPositionViewCounterEmitResult(ParticleAttribute writtenAttributes)
        {
            return ParticleEmitterResult.UnorderedView(dataStore.GetWriteView(ParticleAttribute.Position), writtenAttributes);
        }

        public struct ParticlesReadBinderResult : IDisposable
        {
            private readonly Direct3D11GraphicsContext graphicsContext;
            private readonly int startSlot;

            public ParticlesReadBinderResult(Direct3D11GraphicsContext graphicsContext, int startSlot, int resourceCount)
            {
                this.graphicsContext = graphicsContext;
                this.startSlot = startSlot;
                this.ResourceCount = resourceCount;
            }

            public int ResourceCount { get; }

            public void Dispose()
            {
                if (ResourceCount > 0)
                    graphicsContext.ResourceBindings.DetachResourceReadViews(startSlot, ResourceCount, ResourceBindingStageFlags.Compute);
            }
        }

        public struct ParticlesWriteBinderResult : IDisposable
        {
            private readonly Direct3D11GraphicsContext graphicsContext;
            private readonly int startSlot;

            public ParticlesWriteBinderResult(Direct3D11GraphicsContext graphicsContext, int startSlot, int resourceCount)
            {
                this.graphicsContext = graphicsContext;
                this.startSlot = startSlot;
                this.ResourceCount = resourceCount;
            }

            public int ResourceCount { get; }

            public IDisposable Disposable => this;

            public void Dispose()
            {
                for (int i = 0; i < ResourceCount; i++)
                    graphicsContext.ResourceBindings.DetachWriteViewCompute(startSlot + i);
            }
        }

        public struct ParticlesBinderResult : IDisposable
        {
            public readonly ParticlesReadBinderResult ReadResult;
            public readonly ParticlesWriteBinderResult WriteResult;

            public ParticlesBinderResult(ParticlesReadBinderResult readResult, ParticlesWriteBinderResult writeResult)
            {
                this.ReadResult = readResult;
                this.WriteResult = writeResult;
            }

            public void Dispose()
            {
                ReadResult.Dispose();
                WriteResult.Dispose();
            }
        }
    }
}
