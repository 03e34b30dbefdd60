/*
 * Owns one GPU structured buffer per enabled particle attribute, each with a read view and a write
 * view, all created in the constructor and released together in Dispose. An attribute is created
 * only when the system properties include its flag; the others are absent and HasAttribute reports
 * false for them. Elements are sized per attribute in bytes, and every buffer holds one element
 * per particle except the neighbour list, which holds MaxNeighbours entries per particle. Lookups
 * go through three dictionaries keyed by the same attribute flag.
 */
using SharpDX.Direct3D11;
using System;
using System.Collections.Generic;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    public sealed class ParticleDataStore : IParticleDataStore, IDisposable
    {
        /// <summary>
        /// Must be set before any CreateAttribute call, since each one creates its buffer through
        /// this device.
        /// </summary>
        private Direct3D11GraphicsDevice graphicsDevice;

        /// <summary>
        /// All three dictionaries are filled together in CreateAttribute, so they share the same
        /// set of keys.
        /// </summary>
        private readonly Dictionary<ParticleAttribute, WriteableStructuredBuffer> buffers = new Dictionary<ParticleAttribute, WriteableStructuredBuffer>();
        private readonly Dictionary<ParticleAttribute, StructuredBufferReadView> readViews = new Dictionary<ParticleAttribute, StructuredBufferReadView>();
        private readonly Dictionary<ParticleAttribute, StructuredBufferWriteView> writeViews = new Dictionary<ParticleAttribute, StructuredBufferWriteView>();

        public ParticleDataStore(Direct3D11GraphicsDevice graphicsDevice, ParticleSystemProperties properties)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException(nameof(graphicsDevice));
            if (properties == null)
                throw new ArgumentNullException(nameof(properties));

            // Assigned before the CreateAttribute calls below, which read it.
            this.graphicsDevice = graphicsDevice;

            // Position is the only attribute whose write view uses the counter option; the rest
            // use the default view.
            CreateAttribute(properties, ParticleAttribute.Position, properties.Count, 12, StructuredBufferWriteViewOption.Counter);
            CreateAttribute(properties, ParticleAttribute.Age, properties.Count, 4, StructuredBufferWriteViewOption.Default);
            CreateAttribute(properties, ParticleAttribute.CollisionData, properties.Count, 32, StructuredBufferWriteViewOption.Default);
            CreateAttribute(properties, ParticleAttribute.Color, properties.Count, 16, StructuredBufferWriteViewOption.Default);
            CreateAttribute(properties, ParticleAttribute.Custom, properties.Count, 16, StructuredBufferWriteViewOption.Default);
            CreateAttribute(properties, ParticleAttribute.EmitterID, properties.Count, 4, StructuredBufferWriteViewOption.Default);
            CreateAttribute(properties, ParticleAttribute.Velocity, properties.Count, 12, StructuredBufferWriteViewOption.Default);
            CreateAttribute(properties, ParticleAttribute.Force, properties.Count, 12, StructuredBufferWriteViewOption.Default);
            CreateAttribute(properties, ParticleAttribute.InitialPosition, properties.Count, 12, StructuredBufferWriteViewOption.Default);
            CreateAttribute(properties, ParticleAttribute.Mass, properties.Count, 4, StructuredBufferWriteViewOption.Default);
            CreateAttribute(properties, ParticleAttribute.Normals, properties.Count, 12, StructuredBufferWriteViewOption.Default);
            CreateAttribute(properties, ParticleAttribute.TexCoords, properties.Count, 8, StructuredBufferWriteViewOption.Default);
            CreateAttribute(properties, ParticleAttribute.Size, properties.Count, 4, StructuredBufferWriteViewOption.Default);
            CreateAttribute(properties, ParticleAttribute.TargetPosition, properties.Count, 12, StructuredBufferWriteViewOption.Default);
            CreateAttribute(properties, ParticleAttribute.Flex_Smooth_Position, properties.Count, 16, StructuredBufferWriteViewOption.Default);
            CreateAttribute(properties, ParticleAttribute.Flex_Density, properties.Count, 4, StructuredBufferWriteViewOption.Default);
            CreateAttribute(properties, ParticleAttribute.Flex_Aniso1, properties.Count, 16, StructuredBufferWriteViewOption.Default);
            CreateAttribute(properties, ParticleAttribute.Flex_Aniso2, properties.Count, 16, StructuredBufferWriteViewOption.Default);
            CreateAttribute(properties, ParticleAttribute.Flex_Aniso3, properties.Count, 16, StructuredBufferWriteViewOption.Default);
           
            // One element per neighbour slot: with Count 1000 and MaxNeighbours 16 this buffer
            // holds 16000 elements of 4 bytes, or 64000 bytes.
            CreateAttribute(properties, ParticleAttribute.Flex_Neighbour, properties.Count * properties.MaxNeighbours, 4, StructuredBufferWriteViewOption.Default);
            CreateAttribute(properties, ParticleAttribute.Flex_Neighbour_Count, properties.Count, 4, StructuredBufferWriteViewOption.Default);
            CreateAttribute(properties, ParticleAttribute.Flex_Neighbour_Api_To_Int, properties.Count, 4, StructuredBufferWriteViewOption.Default);
            CreateAttribute(properties, ParticleAttribute.Flex_Neighbour_Int_To_Api, properties.Count, 4, StructuredBufferWriteViewOption.Default);
        }

        private void CreateAttribute(
            ParticleSystemProperties properties,
            ParticleAttribute attributeType,
            int particleCount,
            int stride,
            StructuredBufferWriteViewOption writeViewOption)
        {
            // Skipping disabled attributes leaves them out of all three dictionaries, which is
            // what HasAttribute checks.
            if (properties.Attributes.ContainsFlags(attributeType))
            {
                var buffer = graphicsDevice.ResourceFactory.CreateWriteableStructuredBuffer(particleCount, stride);

                buffers[attributeType] = buffer;
                readViews[attributeType] = buffer.AcquireReadView();
                writeViews[attributeType] = buffer.AcquireWriteView(writeViewOption);
            }
        }

        /// <summary>
        /// The dictionary indexer throws KeyNotFoundException for an attribute that was not
        /// created, so check HasAttribute first when it is optional.
        /// </summary>
        public StructuredBufferReadView GetReadView(ParticleAttribute attribute)
        {
            return readViews[attribute];
        }

        public StructuredBufferWriteView GetWriteView(ParticleAttribute attribute)
        {
            return writeViews[attribute];
        }

        public WriteableStructuredBuffer GetBuffer(ParticleAttribute attribute)
        {
            return buffers[attribute];
        }

        /// <summary>
        /// Views are released before the buffers they were acquired from.
        /// </summary>
        public void Dispose()
        {
            foreach (var view in writeViews.Values)
                view.Dispose();
            foreach (var view in readViews.Values)
                view.Dispose();
            foreach (var buffer in buffers.Values)
                buffer.Dispose();

            // Clearing the dictionaries empties the store, so a second Dispose finds nothing left
            // to release.
            writeViews.Clear();
            readViews.Clear();
            buffers.Clear();
        }

        public bool HasAttribute(ParticleAttribute attribute)
        {
            // readViews has the same keys as the other two dictionaries, so checking it alone is
            // enough.
            return readViews.ContainsKey(attribute);
        }
    }
}
