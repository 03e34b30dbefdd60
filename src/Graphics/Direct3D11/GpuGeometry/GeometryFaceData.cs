/*
 * Allocates the GPU buffers for one copy of a mesh's face data: a 32-bit index buffer and a
 * generation buffer with one Int32 per face. Faces are triangles (3 indices) or quads (4 indices),
 * so the face count is the index capacity divided by that stride. GetIndexView wraps the index
 * buffer for drawing and reads its index count from a separate GPU counter buffer.
 */
using System;
using SeldaVik.Core;
using SharpDX;

namespace SeldaVik.Graphics.Direct3D11.GpuGeometry
{
    public class GeometryFaceData : IDisposable
    {
        /// <summary>
        /// Byte offset 16 in the counter buffer passed to GetIndexView; the index count used for
        /// drawing is read from there.
        /// </summary>
        public const Int32 IndexArgumentsLocation = 4 * 4;

        private ReadWriteRawBuffer indexBuffer;
        private ReadWriteRawBuffer generationBuffer;

        public ReadWriteRawBuffer IndexBuffer { get { return indexBuffer; } }
        public ReadWriteRawBuffer GenerationBuffer { get { return generationBuffer; } }

        public GeometryFaceData (
            Direct3D11GraphicsDevice graphicsDevice, 
            GpuGeometryDescription description,
            GpuGeometryPrimitiveKind primitiveKind)
        {
            // Indices per face. For example, a MaxIndexCount of 300 gives 100 triangle faces or 75
            // quad faces. Integer division drops a partial face.
            Int32 stride = 3;
            if (primitiveKind == GpuGeometryPrimitiveKind.Quad)
            {
                stride = 4;
            }

            // MaxIndexCount Int32 slots. Compute shaders write it through the unordered view, and
            // it can also be bound directly as an index buffer.
            this.indexBuffer = new ReadWriteRawBuffer 
                    (
                        graphicsDevice.ResourceFactory.CreateWriteableRawBuffer
                        (
                            description.MaxIndexCount * SharpDX.Utilities.SizeOf<Int32>(),
                            new RawBufferBinding
                            (
                                RawBufferReadFlags.IndexBuffer | RawBufferReadFlags.ShaderView,
                                RawBufferWriteMode.UnorderedView
                            )
                        )
                    );
            
            // One Int32 per face. For example, 300 triangle indices give 100 faces and 400 bytes.
            this.generationBuffer = new ReadWriteRawBuffer
                (
                    graphicsDevice.ResourceFactory.CreateWriteableRawBuffer
                        (
                            description.MaxIndexCount / stride * SharpDX.Utilities.SizeOf<Int32>(),
                            new RawBufferBinding
                            (
                                RawBufferReadFlags.ShaderView,
                                RawBufferWriteMode.UnorderedView
                            )
                        )
                    );      
        }

        /// <summary>
        /// LargeIndexFormat matches the Int32 elements written into indexBuffer. The draw starts at
        /// index 0 and takes its count from readCountBuffer at IndexArgumentsLocation, not from the
        /// CPU.
        /// </summary>
        public IndexBufferReadView GetIndexView (ReadWriteRawBuffer readCountBuffer)
        {
            return new IndexBufferReadView()
                {
                    Buffer = (SharpDX.Direct3D11.Buffer)this.indexBuffer.Buffer,
                    FirstIndexLocation = 0,
                    IndicesView = new IndexCounterView 
                    {
                        DispatchBuffer = (SharpDX.Direct3D11.Buffer)readCountBuffer.Buffer,
                        IsInGpuBuffer = true,
                        IndexCountLocation = IndexArgumentsLocation
                    },
                    LargeIndexFormat = true,
                    ShaderReadView = this.indexBuffer.ReadView
                };
        }

        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref this.indexBuffer);
            SeldaVik.Core.Utilities.SafeDispose(ref this.generationBuffer);
        }
        
    }
}
