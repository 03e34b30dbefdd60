/*
 * Decodes one packed mesh from a data stream into GPU buffers and a Geometry. Load reads the
 * MeshData record at the stream position and sizes the payload with CalculateMeshSize. When the
 * file header names the LZF compressor, it first inflates the payload into a scratch heap block.
 * It then walks a single pointer through indices, positions and the optional normal, texcoord,
 * tangent and binormal arrays, creating one immutable buffer per array, and builds a matching
 * input layout. The caller supplies the file-level Header and MeshLocation, and gets the created
 * buffers back through a disposable.
 */
namespace SeldaVik.Graphics.Direct3D11
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using SeldaVik.Core;
    using SeldaVik.Core.Graphics;
    using SeldaVik.Core.IO;
    using SeldaVik.Core.IO.Compression;
    using SharpDX;
    using SharpDX.Direct3D;
    using SharpDX.Direct3D11;
    using SharpDX.Multimedia;
    using System.IO.Compression;
    using SharpDX.DXGI;
    using Utilities = SharpDX.Utilities;

    [ComVisible(false)]
	public partial class FlareMeshReader
	{
		/// <summary>
		/// File header; Load reads only Compressor from it, to choose between reading the payload
		/// in place and LZF decompression.
		/// </summary>
		public struct Header
		{
			public FourCC Magic;
			public FourCC Compressor;
			public int MeshCount;
			public int MeshLocationTable;
		}

		/// <summary>
		/// Per-mesh record stored ahead of each payload and read with Read&lt;MeshData&gt;, so its
		/// field order and size define the stored layout; any non-zero Has* value counts as
		/// present.
		/// </summary>
		public struct MeshData
		{
			public int VertexCount;
			public int IndexCount;

			public int HasNormals;
			public int HasTexCoord;
			public int HasTangent;

			public BoundingBox BoundingBox;
			/// <summary>
			/// Passed back to the caller unchanged through Load's tag output.
			/// </summary>
			public Int3 Extra;
		}

		public struct MeshLocation
		{
			// keep them in 64bits alignment
			// going 32bits Major is not to important
			// but 32 bits Minor is ... 1.52 GB
			// possibly not.
			public long Offset, Length;
		}

		/// <summary>
		/// One decompressor shared by every LZF mesh; Load calls it with raw pointers.
		/// </summary>
		public static readonly LZF lzfCodec = new LZF();
		public static readonly FourCC fcc = new FourCC("FLGE");

		public static readonly FourCC nocomp = new FourCC("UNCO");
		public static readonly FourCC snappy = new FourCC("SNPY");
		public static readonly FourCC lzf    = new FourCC("LZFC");

        /// <summary>
        /// Returns the byte size of the record plus its payload: 4 bytes per index, 12 per
        /// position, and per vertex 12 for normals, 8 for texcoords and 24 for the tangent and
        /// binormal pair. For 100 vertices and 300 indices with normals and texcoords: 1200 + 1200
        /// + 1200 + 800 = 4400 bytes plus SizeOf&lt;MeshData&gt;.
        /// </summary>
        private static int CalculateMeshSize(MeshData meshData)
        {
            // Checked arithmetic turns an oversized count into OverflowException, which Load
            // reports as invalid data.
            checked
            {
                int size = Utilities.SizeOf<MeshData>();

                size += meshData.IndexCount * sizeof(int);
                size += meshData.VertexCount * sizeof(float) * 3;
                if (meshData.HasNormals != 0)
                {
                    size += meshData.VertexCount * sizeof(float) * 3;
                }
                if (meshData.HasTexCoord != 0)
                {
                    size += meshData.VertexCount * sizeof(float) * 2;
                }

                if (meshData.HasTangent != 0)
                {
                    size += meshData.VertexCount * sizeof(float) * 3;
                    size += meshData.VertexCount * sizeof(float) * 3;
                }

                return size;
            }
        }

        /// <summary>
        /// Reads the mesh at the current stream position, which must be the start of its MeshData
        /// record; with LZF, loc.Length must cover that record plus the compressed bytes. Throws
        /// InvalidDataException on negative counts, an overflowing size or a payload longer than
        /// the stream holds.
        /// </summary>
        private static unsafe Geometry Load(Direct3D11GraphicsDevice graphicsDevice, DataStream dataStream, MeshLocation loc, Header head, out Int3 tag, out IDisposable dispose)
        {
            // Advances the stream past the record, so PositionPointer below points at the payload.
            var meshData = dataStream.Read<MeshData>();
            tag = meshData.Extra;

            if (meshData.VertexCount < 0 || meshData.IndexCount < 0)
            {
                throw new System.IO.InvalidDataException("Invalid vertex or index count in mesh data.");
            }

            int meshSize;
            try
            {
                meshSize = CalculateMeshSize(meshData);
            }
            catch (OverflowException)
            {
                throw new System.IO.InvalidDataException("Mesh data size is too large.");
            }

            // Bytes left after the record; both length checks compare against this.
            long available = dataStream.Length - dataStream.Position;

            var dataPointer = dataStream.PositionPointer;

            HeapMemory decomp = null;
            if (head.Compressor == lzf)
            {
                // The location length includes the record already read, so subtracting its size
                // leaves the compressed bytes; the int limit is needed because the codec takes an
                // int length.
                long compressedLength = loc.Length - Utilities.SizeOf<MeshData>();
                if (compressedLength < 0 || compressedLength > available || compressedLength > int.MaxValue)
                {
                    throw new System.IO.InvalidDataException("Invalid compressed mesh data length.");
                }

                // Sized to the full meshSize, which counts the record's size on top of the
                // payload.
                decomp = new HeapMemory(meshSize);

                lzfCodec.DecompressUnsafe(
                    (byte*)dataPointer,
                    (int)compressedLength,
                    (byte*)decomp.DataPointer,
                    decomp.Capacity);

                // From here on every buffer reads from the decompressed block instead of the
                // stream.
                dataPointer = decomp.DataPointer;
            }
            else if (meshSize - Utilities.SizeOf<MeshData>() > available)
            {
                throw new System.IO.InvalidDataException("Mesh data exceeds the available stream length.");
            }

            ImmutableVertexBuffer positionBuffer;
            ImmutableIndexBuffer indexBuffer;

            ImmutableVertexBuffer normalBuffer = null;
            ImmutableVertexBuffer texCoordBuffer = null;
            ImmutableVertexBuffer binormBuffer = null;
            ImmutableVertexBuffer tangentBuffer = null;

            // The order here sets the vertex-stream order handed to Geometry and must match the
            // slot order of the input elements built below.
            List<VertexBufferReadView> vertexViews = new List<VertexBufferReadView>();

            // Indices come first in the payload and are 32-bit.
            indexBuffer = graphicsDevice.ResourceFactory.CreateImmutableIndexBuffer(
                dataPointer,
                meshData.IndexCount,
                fourBytesInt: true);

            // Each advance uses the element size of the buffer just created, which leaves the
            // pointer at the start of the next array.
            dataPointer = dataPointer + meshData.IndexCount * sizeof(int);

            positionBuffer = graphicsDevice.ResourceFactory.CreateImmutableVertexBuffer(
                elementSize: sizeof(float) * 3,
                elementCount: meshData.VertexCount,
                initialData: dataPointer);

            dataPointer = dataPointer + meshData.VertexCount * 12;

            vertexViews.Add(positionBuffer);

            if (meshData.HasNormals != 0)
            {
                normalBuffer = graphicsDevice.ResourceFactory.CreateImmutableVertexBuffer(
                    elementSize: sizeof(float) * 3,
                    elementCount: meshData.VertexCount,
                    initialData: dataPointer);

                dataPointer = dataPointer + meshData.VertexCount * 12;

                vertexViews.Add(normalBuffer);
            }

            if (meshData.HasTexCoord != 0)
            {
                texCoordBuffer = graphicsDevice.ResourceFactory.CreateImmutableVertexBuffer(
                    elementSize: sizeof(float) * 2,
                    elementCount: meshData.VertexCount,
                    initialData: dataPointer);

                dataPointer = dataPointer + meshData.VertexCount * (sizeof(float) * 2);

                vertexViews.Add(texCoordBuffer);
            }

            // Tangents come before binormals in the payload, and one flag controls both.
            if (meshData.HasTangent != 0)
            {
                tangentBuffer = graphicsDevice.ResourceFactory.CreateImmutableVertexBuffer(
                    elementSize: sizeof(float) * 3,
                    elementCount: meshData.VertexCount,
                    initialData: dataPointer);

                dataPointer = dataPointer + meshData.VertexCount * (sizeof(float) * 3);

                binormBuffer = graphicsDevice.ResourceFactory.CreateImmutableVertexBuffer(
                    elementSize: sizeof(float) * 3,
                    elementCount: meshData.VertexCount,
                    initialData: dataPointer);

                dataPointer = dataPointer + meshData.VertexCount * (sizeof(float) * 3);

                vertexViews.Add(tangentBuffer);
                vertexViews.Add(binormBuffer);
            }

            // Released only after every buffer creation call above has read from dataPointer.
            if (decomp != null)
            {
                decomp.Dispose();
            }

            // Disposing this releases the index and position buffers and whichever optional
            // buffers were created; the null-conditional calls skip the rest.
            dispose = new DelegateDisposable(() =>
            {
                positionBuffer.Dispose();
                indexBuffer.Dispose();
                normalBuffer?.Dispose();
                texCoordBuffer?.Dispose();
                tangentBuffer?.Dispose();
                binormBuffer?.Dispose();
            });

            var inputElements = new List<InputElement>();
            // One slot per stream, counted in the same order vertexViews was filled, so each
            // element's slot is the index of its buffer.
            int slot = 0;
            inputElements.Add(new InputElement("POSITION", 0, SharpDX.DXGI.Format.R32G32B32_Float, InputElement.AppendAligned, slot++));
            if (meshData.HasNormals != 0)
            {
                inputElements.Add(new InputElement("NORMAL", 0, SharpDX.DXGI.Format.R32G32B32_Float, InputElement.AppendAligned, slot++));
            }

            if (meshData.HasTexCoord != 0)
            {
                inputElements.Add(new InputElement("TEXCOORD", 0, SharpDX.DXGI.Format.R32G32_Float, InputElement.AppendAligned, slot++));
            }

            if (meshData.HasTangent != 0)
            {
                inputElements.Add(new InputElement("TANGENT", 0, SharpDX.DXGI.Format.R32G32B32_Float, InputElement.AppendAligned, slot++));
                inputElements.Add(new InputElement("BINORMAL", 0, SharpDX.DXGI.Format.R32G32B32_Float, InputElement.AppendAligned, slot++));
            }

            // The custom layout is kept only for flag mixes that have no preset, such as positions
            // with texcoords but no normals.
            var layout = GeometryLayout.AsCustom(inputElements.ToArray());
            // All three flags select the full preset; normals with texcoords but no tangents
            // select the second; normals alone select the third.
            if (meshData.HasNormals != 0 && meshData.HasTexCoord != 0 && meshData.HasTangent != 0)
            {
                layout = GeometryLayout.AsPreset(VertexLayoutPreset.Position3_Normal3_UV2_TBN3_Array, VertexLayoutPacking.Array);
            }
            else if (meshData.HasNormals != 0 && meshData.HasTexCoord != 0)
            {
                layout = GeometryLayout.AsPreset(VertexLayoutPreset.Position3_Normal3_UV2, VertexLayoutPacking.Array);
            }
            else if (meshData.HasNormals != 0 && meshData.HasTexCoord == 0 && meshData.HasTangent == 0)
            {
                layout = GeometryLayout.AsPreset(VertexLayoutPreset.Position3_Normal3, VertexLayoutPacking.Array);
            }

            // Turns the layout into a cached binding id, which Geometry stores next to it.
            var layoutId = graphicsDevice.GeometryBindingCache.GetBindingId(layout);

            return new Geometry(
                PrimitiveTopology.TriangleList,
                layout,
                layoutId,
                indexBuffer,
                meshData.BoundingBox,
                vertexViews.ToArray());
        }
	}
}
