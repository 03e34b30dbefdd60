/*
 * Creates and looks up the per-vertex GPU buffers of a mesh, one raw buffer per enabled attribute.
 * Each buffer is sized MaxVertexCount times the attribute's byte size. Buffers are keyed by the
 * attribute's integer value plus a slot index, so extra weight channels take consecutive keys
 * starting at the Weight value. GetVertexViews packs the enabled buffers into an ordered array of
 * draw views whose vertex count comes from a GPU counter buffer.
 */
using System;
using System.Collections.Generic;
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SharpDX;

namespace SeldaVik.Graphics.Direct3D11.GpuGeometry
{
    public static class GeometryVertexAttributeExtensions
    {
        /// <summary>
        /// Returns bytes per vertex. Three-float attributes take 12, texcoords 8, and object id,
        /// weight and any other value 4.
        /// </summary>
        public static Int32 GetVertexSize(this GeometryVertexAttribute attribute)
        {
            switch (attribute)
            {                
                case GeometryVertexAttribute.Position:
                case GeometryVertexAttribute.Normal:
                case GeometryVertexAttribute.Tangent:
                case GeometryVertexAttribute.Binormal:
                    return 3 * sizeof(Single);
                
                case GeometryVertexAttribute.Texcoord:
                    return 2 * sizeof(Single);

                case GeometryVertexAttribute.ObjectId:
                case GeometryVertexAttribute.Weight:
                    return sizeof(Int32);
               
                default:
                    return sizeof(Int32);
            }
        }
    }

    public sealed class GeometryVertexData : IDisposable
    {
        public const Int32 VertexLocation = 0;

        /// <summary>
        /// Keyed by (Int32)attribute + slot. Non-weight attributes always use slot 0.
        /// </summary>
        private Dictionary<Int32, ReadWriteRawBuffer> vertexBuffers = new Dictionary<Int32, ReadWriteRawBuffer>();

        private GpuGeometryDescription description;

        public GeometryVertexData
            (
                Direct3D11GraphicsDevice graphicsDevice, GpuGeometryDescription description
            )
        {
            this.description = description;

            this.CreateVertexBuffer(graphicsDevice, GeometryVertexAttribute.Position, 0);
            this.CreateVertexBuffer(graphicsDevice, GeometryVertexAttribute.Normal, 0);
            
            if (description.EnableTexCoord)
            {
                this.CreateVertexBuffer(graphicsDevice, GeometryVertexAttribute.Texcoord, 0);
            }
            if (description.EnableObjectId)
            {
                this.CreateVertexBuffer(graphicsDevice, GeometryVertexAttribute.ObjectId, 0);
            }
            // Tangent and binormal are created only when texcoords are enabled too. A tangent
            // frame alone adds no buffers.
            if (description.EnableTangentFrame && description.EnableTexCoord)
            {
                this.CreateVertexBuffer(graphicsDevice, GeometryVertexAttribute.Tangent, 0);
                this.CreateVertexBuffer(graphicsDevice, GeometryVertexAttribute.Binormal, 0);
            }
            // Weight channel i gets key (Int32)Weight + i. A key already taken by another
            // attribute makes CreateVertexBuffer throw.
            for (Int32 i = 0; i < description.VertexWeightChannelCount; i++)
            {
                this.CreateVertexBuffer(graphicsDevice, GeometryVertexAttribute.Weight, i);
            }
        }
        
        /// <summary>
        /// Throws KeyNotFoundException for an attribute whose buffer was not created by the
        /// constructor.
        /// </summary>
        public ReadWriteRawBuffer GetVertexBuffer (GeometryVertexAttribute attribute)
        {
            return this.vertexBuffers[(Int32)attribute];
        }

        public ReadWriteRawBuffer GetVertexWeightBuffer (Int32 slot)
        {
            // The slot is mapped onto the configured channel count by InfiniteModIndexer and added
            // to 6. That base must equal (Int32)GeometryVertexAttribute.Weight to find the buffers
            // created in the constructor.
            Int32 index = 6 + SeldaVik.Core.Utilities.InfiniteModIndexer(slot, description.VertexWeightChannelCount);

            return this.vertexBuffers[index];
        }

        private void CreateVertexBuffer
            (
                Direct3D11GraphicsDevice graphicsDevice,
                GeometryVertexAttribute vertexAttribute,
                Int32 slotIndex
            )
        {
            // For example, weight channel 2 is stored at (Int32)Weight + 2.
            Int32 index = ((Int32)vertexAttribute) + slotIndex;

            // Duplicate keys are rejected rather than replaced, so an earlier buffer is never
            // orphaned undisposed.
            if (this.vertexBuffers.ContainsKey(index))
            {
                throw new InvalidOperationException("vertex attribute already exists");
            }

            // For example, 1000 vertices give a 12000-byte position buffer and an 8000-byte
            // texcoord buffer.
            this.vertexBuffers[index] = new ReadWriteRawBuffer 
                (
                    graphicsDevice.ResourceFactory.CreateWriteableRawBuffer
                        (
                            this.description.MaxVertexCount * vertexAttribute.GetVertexSize(),
                            new RawBufferBinding
                            (
                                RawBufferReadFlags.VertexBuffer | RawBufferReadFlags.ShaderView,
                                RawBufferWriteMode.UnorderedView
                            )
                        )
                )
                
             ;
        }           

        /// <summary>
        /// Both the first vertex and the vertex count location are VertexLocation, so the count is
        /// read from byte 0 of readCountBuffer.
        /// </summary>
        public VertexBufferReadView GetVertexBufferView
            (GeometryVertexAttribute vertexAttribute, ReadWriteRawBuffer readCountBuffer)
        {
            ReadWriteRawBuffer b = this.vertexBuffers[(Int32)vertexAttribute];

            return new VertexBufferReadView
                {
                    Buffer = (SharpDX.Direct3D11.Buffer)b.Buffer,
                    FirstVertexLocation = VertexLocation,
                    ShaderReadView = b.ReadView,

                    VertexCountView = new VertexCounterView
                        {
                            DispatchBuffer = (SharpDX.Direct3D11.Buffer)readCountBuffer.Buffer,
                            IsInGpuBuffer = true,
                            VertexCountLocation = VertexLocation
                        },
                    VertexSize = vertexAttribute.GetVertexSize()
                };
        }

        public VertexBufferReadView[] GetVertexViews(ReadWriteRawBuffer readCountBuffer)
        {
            // The count mirrors the constructor: two for position and normal, one for texcoord,
            // two more for tangent frame only with texcoord, and one for object id. With texcoord
            // and tangent frame but no object id this gives 5.
            Int32 numViews = 2;
            if (this.description.EnableTexCoord)
            {
                numViews++;
                if (this.description.EnableTangentFrame)
                {
                    numViews += 2;
                }
            }
            if (this.description.EnableObjectId)
            {
                numViews++;
            }

            var views = new VertexBufferReadView[numViews];
            views[0] = GetVertexBufferView(GeometryVertexAttribute.Position, readCountBuffer);
            views[1] = GetVertexBufferView(GeometryVertexAttribute.Normal, readCountBuffer);
            // The object id stays in slot 2, where its layout reads it; texcoords follow it.
            Int32 uvSlot = 2;
            if (this.description.EnableObjectId)
            {
                views[uvSlot++] = GetVertexBufferView(GeometryVertexAttribute.ObjectId, readCountBuffer);
            }
            if (this.description.EnableTexCoord)
            {
                views[uvSlot] = GetVertexBufferView(GeometryVertexAttribute.Texcoord, readCountBuffer);
            }
            // Tangent and binormal follow the texcoord view. With all options on, the order is
            // position, normal, object id, texcoord, tangent, binormal, six views.
            if (this.description.EnableTexCoord && this.description.EnableTangentFrame)
            {
                views[uvSlot + 1] = GetVertexBufferView(GeometryVertexAttribute.Tangent, readCountBuffer);
                views[uvSlot + 2] = GetVertexBufferView(GeometryVertexAttribute.Binormal, readCountBuffer);
            }

            return views;
        }

        /// <summary>
        /// The dictionary is cleared after disposal, so a repeated Dispose finds nothing to
        /// dispose.
        /// </summary>
        public void Dispose()
        {
            foreach (var b in this.vertexBuffers.Values)
            {
                b.Dispose();
            }
            this.vertexBuffers.Clear();
        }
    }
}
