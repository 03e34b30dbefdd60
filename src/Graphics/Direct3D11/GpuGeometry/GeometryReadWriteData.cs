/*
 * Holds the face-side buffers for a GPU mesh. Two GeometryFaceData copies serve as read and write
 * sides that SwapBuffers exchanges between passes. There is one float weight buffer per face
 * weight channel. Quad meshes also get a triangle index buffer with six indices per quad. Only the
 * two face data copies swap; the weight buffers and the triangle buffer stay fixed.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SharpDX;

namespace SeldaVik.Graphics.Direct3D11.GpuGeometry
{
    public class GeometryReadWriteData : IDisposable
    {
        private GeometryFaceData faceDataRead;
        private GeometryFaceData faceDataWrite;

        private ReadWriteRawBuffer triangleFaceBuffer;

        /// <summary>
        /// One buffer per face weight channel, sized one Single per face.
        /// </summary>
        private Spread<ReadWriteRawBuffer> indexWeightBuffers;

        public GeometryFaceData ReadData { get { return faceDataRead; } }
        public GeometryFaceData WriteData { get { return faceDataWrite; } }

        public ReadWriteRawBuffer TriangleFaceBuffer { get { return triangleFaceBuffer; } }

        public Int32 IndexWeightChannelCount { get { return indexWeightBuffers.SliceCount; } }

        public ReadWriteRawBuffer GetWeightChannel (Int32 channel)
        {
            return indexWeightBuffers[channel];
        }

        public GeometryReadWriteData
            (
                Direct3D11GraphicsDevice graphicsDevice,
                GpuGeometryDescription description,
                GpuGeometryPrimitiveKind primitiveKind
            )
        {
            // Same stride rule as GeometryFaceData, so each weight buffer holds exactly one value
            // per face.
            Int32 stride = 3;
            if (primitiveKind == GpuGeometryPrimitiveKind.Quad)
            {
                stride = 4;
            }

            this.faceDataRead = new GeometryFaceData(graphicsDevice, description, primitiveKind);
            this.faceDataWrite = new GeometryFaceData(graphicsDevice, description, primitiveKind);

            this.indexWeightBuffers = new Spread<ReadWriteRawBuffer>(description.FaceWeightChannelCount);
            // With zero FaceWeightChannelCount the spread is empty, and IndexWeightChannelCount
            // reports 0.
            for (Int32 i = 0; i < description.FaceWeightChannelCount; i++)
            {
                this.indexWeightBuffers[i] = new ReadWriteRawBuffer
                    (
                        graphicsDevice.ResourceFactory.CreateWriteableRawBuffer
                        (
                             description.MaxIndexCount / stride * SharpDX.Utilities.SizeOf<Single>(),
                             new RawBufferBinding
                             (
                                 RawBufferReadFlags.ShaderView,
                                 RawBufferWriteMode.UnorderedView
                             )
                        )
                    );   
            }

            if (primitiveKind == GpuGeometryPrimitiveKind.Quad)
            {
                // Each quad becomes two triangles, six indices. For example, a MaxIndexCount of
                // 400 gives 100 quads, 600 indices and 2400 bytes. For triangle meshes
                // triangleFaceBuffer stays null.
                Int32 triangleFaceIndices = (description.MaxIndexCount / 4) * 6;

                this.triangleFaceBuffer = new ReadWriteRawBuffer
                (
                    graphicsDevice.ResourceFactory.CreateWriteableRawBuffer
                        (
                            triangleFaceIndices * SharpDX.Utilities.SizeOf<Int32>(),
                            new RawBufferBinding
                            (
                                RawBufferReadFlags.IndexBuffer | RawBufferReadFlags.ShaderView,
                                RawBufferWriteMode.UnorderedView
                            )
                        )
                 );
            } 
        }

        /// <summary>
        /// Swaps references only, and no GPU data moves. Callers holding views taken from ReadData
        /// or WriteData before the swap still point at the old buffers.
        /// </summary>
        public void SwapBuffers ()
        {
            SharpDX.Utilities.Swap(ref this.faceDataRead, ref this.faceDataWrite);
        }

        public void Dispose ()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref this.faceDataRead);
            SeldaVik.Core.Utilities.SafeDispose(ref this.faceDataWrite);
            SeldaVik.Core.Utilities.SafeDispose(ref this.triangleFaceBuffer);
            // Each entry is nulled after disposal, so a second Dispose call skips it.
            for (Int32 i = 0; i < this.indexWeightBuffers.SliceCount; i++)
            {
                if (this.indexWeightBuffers[i] != null)
                {
                    this.indexWeightBuffers[i].Dispose();
                    this.indexWeightBuffers[i] = null;
                }
            }
        }

    }
}
