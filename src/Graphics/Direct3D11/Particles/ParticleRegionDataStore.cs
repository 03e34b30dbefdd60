/*
 * Exposes a contiguous range of particles from a main ParticleDataStore as a data store of its
 * own, by acquiring read and write views limited to that element range on the main store's
 * buffers. Only thirteen attributes are considered, and each only if the main store has it, so
 * HasAttribute is false for the others, such as TexCoords or the Flex attributes, even when the
 * main store holds them. The region owns its views but not the buffers, so the main store has to
 * outlive it.
 */
using System;
using System.Collections.Generic;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    public sealed class ParticleRegionDataStore : IParticleDataStore, IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;

        private readonly Dictionary<ParticleAttribute, StructuredBufferReadView> readViews = new Dictionary<ParticleAttribute, StructuredBufferReadView>();
        private readonly Dictionary<ParticleAttribute, StructuredBufferWriteView> writeViews = new Dictionary<ParticleAttribute, StructuredBufferWriteView>();

        public ParticleRegionDataStore(Direct3D11GraphicsDevice graphicsDevice,
            ParticleDataStore mainDataStore,
            int firstElement,
            int elementCount)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException(nameof(graphicsDevice));

            this.graphicsDevice = graphicsDevice;

            // Position again takes the counter option, matching the main store.
            CreateAttribute(mainDataStore, ParticleAttribute.Position, firstElement, elementCount, StructuredBufferWriteViewOption.Counter);
            CreateAttribute(mainDataStore, ParticleAttribute.Age, firstElement, elementCount, StructuredBufferWriteViewOption.Default);
            CreateAttribute(mainDataStore, ParticleAttribute.CollisionData, firstElement, elementCount, StructuredBufferWriteViewOption.Default);
            CreateAttribute(mainDataStore, ParticleAttribute.Color, firstElement, elementCount, StructuredBufferWriteViewOption.Default);
            CreateAttribute(mainDataStore, ParticleAttribute.Custom, firstElement, elementCount, StructuredBufferWriteViewOption.Default);
            CreateAttribute(mainDataStore, ParticleAttribute.EmitterID, firstElement, elementCount, StructuredBufferWriteViewOption.Default);
            CreateAttribute(mainDataStore, ParticleAttribute.Force, firstElement, elementCount, StructuredBufferWriteViewOption.Default);
            CreateAttribute(mainDataStore, ParticleAttribute.Velocity, firstElement, elementCount, StructuredBufferWriteViewOption.Default);
            CreateAttribute(mainDataStore, ParticleAttribute.InitialPosition, firstElement, elementCount, StructuredBufferWriteViewOption.Default);
            CreateAttribute(mainDataStore, ParticleAttribute.Mass, firstElement, elementCount, StructuredBufferWriteViewOption.Default);
            CreateAttribute(mainDataStore, ParticleAttribute.Normals, firstElement, elementCount, StructuredBufferWriteViewOption.Default);
            CreateAttribute(mainDataStore, ParticleAttribute.Size, firstElement, elementCount, StructuredBufferWriteViewOption.Default);
            CreateAttribute(mainDataStore, ParticleAttribute.TargetPosition, firstElement, elementCount, StructuredBufferWriteViewOption.Default);
        }

        /// <summary>
        /// Views cover elements firstElement through firstElement + elementCount - 1: with 100 and
        /// 50 they span elements 100 to 149 of the shared buffer.
        /// </summary>
        private void CreateAttribute(ParticleDataStore mainDataStore, ParticleAttribute attributeType,
            int firstElement,
            int elementCount,
            StructuredBufferWriteViewOption writeViewOption)
        {
            if (mainDataStore.HasAttribute(attributeType))
            {
                // The buffer belongs to the main store and is not kept or disposed here.
                var buffer = mainDataStore.GetBuffer(attributeType);

                readViews[attributeType] = buffer.AcquireReadView(firstElement, elementCount);
                writeViews[attributeType] = buffer.AcquireWriteView(firstElement, elementCount, writeViewOption);
            }
        }

        public StructuredBufferReadView GetReadView(ParticleAttribute attribute)
        {
            return readViews[attribute];
        }

        public StructuredBufferWriteView GetWriteView(ParticleAttribute attribute)
        {
            return writeViews[attribute];
        }

        /// <summary>
        /// Only the views are released; the underlying buffers stay with the main store.
        /// </summary>
        public void Dispose()
        {
            foreach (var view in writeViews.Values)
                view.Dispose();
            foreach (var view in readViews.Values)
                view.Dispose();

            writeViews.Clear();
            readViews.Clear();
        }

        public bool HasAttribute(ParticleAttribute attribute)
        {
            return readViews.ContainsKey(attribute);
        }
    }
}
