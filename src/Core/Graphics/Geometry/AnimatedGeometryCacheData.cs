/*
 * Keeps the unmanaged memory for an indexed mesh whose vertex attributes may change per frame: one
 * block of int indices plus one block per requested vertex attribute. The constructor allocates
 * everything at once from the attribute list. An attribute flagged as animated gets room for every
 * frame, and any other attribute gets room for a single frame. The lookup methods scan the
 * attribute array in order and use the first entry with a matching kind, so a duplicated kind
 * hides its later copies. Dispose releases the attribute blocks and then the index block.
 */
using System;
using System.Linq;
using SeldaVik.Core.Graphics.Geometry;
using SharpDX;

namespace SeldaVik.Core.Graphics.Geometry
{
    public class AnimatedGeometryCacheData : IDisposable
    {
        public readonly int VertexCount;
        public readonly int IndicesCount;
        public readonly int FrameCount;

        private VertexAttributeData[] vertexBuffers;

        private HeapMemory indexBuffer;

        public AnimatedGeometryCacheData(int vertexCount, int indicesCount, int frameCount, params Tuple<VertexAttributeKind, bool>[] attributes)
        {
            VertexCount = vertexCount;
            IndicesCount = indicesCount;
            FrameCount = frameCount;

            // Room for IndicesCount 32-bit indices, for example 36 indices take 36*4 = 144 bytes.
            indexBuffer = new HeapMemory(indicesCount*sizeof(int));
            // Each tuple gives the attribute kind (Item1) and whether it is stored per frame
            // (Item2), and the array keeps the order the attributes were passed in.
            vertexBuffers = attributes.Select(a => VertexAttributeData.FromAttribute(a.Item1, vertexCount, frameCount, a.Item2)).ToArray();
        }

        struct VertexAttributeData : IDisposable
        {
            public VertexAttributeKind Attribute;

            public HeapMemory Data;

            public bool IsAnimated;

            /// <summary>
            /// Length without frames * frames
            /// </summary>
            public int ElementCount;

            public static VertexAttributeData FromAttribute(VertexAttributeKind attribute, int vertexCount, int frameCount, bool isAnimated)
            {
                // Animated data stores every frame one after another. With 100 vertices and 30
                // frames, an animated attribute holds 3000 elements and a static one holds 100.
                // The byte size then multiplies this count by the attribute's vertex size.
                var dataSize = (isAnimated ? frameCount : 1) * vertexCount;
                HeapMemory dataPtr = new HeapMemory(attribute.GetVertexSize() * dataSize);
                return new VertexAttributeData
                {
                    Attribute = attribute,
                    Data = dataPtr,
                    ElementCount = dataSize,
                    IsAnimated = isAnimated
                };
            }


            public void Dispose()
            {
                Utilities.SafeDispose(ref Data);
            }
        }

        /// <summary>
        /// Returns false both when the attribute is absent and when it is present but static, so
        /// call HasAttribute to tell those two cases apart.
        /// </summary>
        public bool IsAnimated(VertexAttributeKind attribute)
        {
            for(int i = 0; i < vertexBuffers.Length; i++)
                if (vertexBuffers[i].Attribute == attribute)
                    return vertexBuffers[i].IsAnimated;

            return false;
        }

        public bool HasAttribute(VertexAttributeKind attribute)
        {
            for (int i = 0; i < vertexBuffers.Length; i++)
                if (vertexBuffers[i].Attribute == attribute)
                    return true;

            return false;
        }

        /// <summary>
        /// Gives IntPtr.Zero when no attribute of this kind was requested at construction, so
        /// callers must check the result before writing through it.
        /// </summary>
        public IntPtr GetBufferData (VertexAttributeKind attribute)
        {
            for (int i = 0; i < vertexBuffers.Length; i++)
                if (vertexBuffers[i].Attribute == attribute)
                    return vertexBuffers[i].Data.DataPointer;

            return IntPtr.Zero;
        }

        /// <summary>
        /// The block holds IndicesCount ints, as sized in the constructor.
        /// </summary>
        public IntPtr GetIndexData()
        {
            return indexBuffer.DataPointer;
        }

        public void Dispose()
        {
            Utilities.SafeDisposeAll(vertexBuffers);
            Utilities.SafeDispose(ref indexBuffer);
        }
    }
}
