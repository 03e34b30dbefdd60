/*
 * Serialises geometries into a byte image: a header, then one record per geometry, then a table of
 * record offsets and lengths. For each record, WriteMesh reads the mesh buffers back from the GPU
 * and computes normals or a tangent frame when they are missing or forced. It picks a bounding
 * box, lays the attribute arrays end to end, optionally compresses that payload with LZF or
 * Snappy, and prefixes an uncompressed MeshData. Pinned bridges the managed arrays to the
 * pointer-based MeshProcUtils routines.
 */
namespace SeldaVik.Graphics.Direct3D11
{
    using System;
    using System.IO;
    using System.Runtime.InteropServices;
    using SeldaVik.Core.Collections;
    using SeldaVik.Core.IO.Compression;
    using SeldaVik.Core.Maths;
    using SharpDX;
    using Utilities = SharpDX.Utilities;

	public partial class FlareMeshWriter
	{
        private static readonly LZF lzfCodec = new LZF();

        /// <summary>
        /// Writes the header, one record per geometry (its MeshData, then indices, positions and
        /// the optional normals, texture coordinates, tangents and binormals, compressed after the
        /// MeshData when asked), and last the location table. Tags pair with geometries by index.
        /// </summary>
        public static byte[] WriteArrayCompressed(Direct3D11GraphicsDevice graphicsDevice, Spread<Geometry> geometries, Spread<Int3> tags, MeshExportOptions exportOptions)
        {
            // Any compressor option other than Lzf or Snappy is tagged nocomp. MeshLocationTable
            // is left unset here because it is known only after every record is written.
            var header = new Header
            {
                Magic = fcc,
                Compressor = exportOptions.compressor == Compressor.Lzf ? lzf : exportOptions.compressor == Compressor.Snappy ? snappy : nocomp,
                MeshCount = geometries.SliceCount,
            };
            var locations = new MeshLocation[geometries.SliceCount];

            using (var stream = new MemoryStream())
            {
                // A first copy of the header reserves its bytes, so the first record starts at
                // SizeOf<Header>(). The same bytes are overwritten at the end.
                stream.Write(Utilities.ToByteArray(new[] { header }), 0, Utilities.SizeOf<Header>());

                for (int i = 0; i < geometries.SliceCount; i++)
                {
                    // Offset is the absolute stream position. Length covers the MeshData block
                    // plus the payload, compressed or not.
                    locations[i].Offset = stream.Position;
                    // Tags are optional: a null or empty spread gives Int3.Zero to every mesh.
                    Int3 tag = tags != null && tags.SliceCount > 0 ? tags[i] : Int3.Zero;
                    byte[] record = WriteMesh(graphicsDevice, geometries[i], tag, exportOptions);
                    stream.Write(record, 0, record.Length);
                    locations[i].Length = record.Length;
                }

                header.MeshLocationTable = (int)stream.Position;
                // With no geometries nothing follows the header, and MeshLocationTable equals the
                // header size.
                if (locations.Length > 0)
                {
                    stream.Write(Utilities.ToByteArray(locations), 0, locations.Length * Utilities.SizeOf<MeshLocation>());
                }

                // Rewinding and rewriting the same-sized header leaves the stream length
                // unchanged. ToArray returns the whole content whatever the position.
                stream.Position = 0;
                stream.Write(Utilities.ToByteArray(new[] { header }), 0, Utilities.SizeOf<Header>());
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Returns null when the geometry has no view for the semantic. Otherwise it reads the
        /// view's whole parent buffer back and resizes the array to count, which trims extra
        /// elements or pads with zeros.
        /// </summary>
        private static T[] ReadAttribute<T>(Direct3D11GraphicsDevice graphicsDevice, Geometry geometry, string semantic, int count) where T : struct
        {
            RawBufferReadView view;
            if (!geometry.TryGetReadView(semantic, out view))
            {
                return null;
            }
            var data = graphicsDevice.CommandEncoder.EnqueueReadbackTask("Read " + semantic, ctx => ctx.ReadbackPipeline.ReadBufferDebug<T>(view.ParentBuffer));
            Array.Resize(ref data, count);
            return data;
        }

        private static byte[] WriteMesh(Direct3D11GraphicsDevice graphicsDevice, Geometry geometry, Int3 tag, MeshExportOptions exportOptions)
        {
            // GetMetadata sets the counts and the Has* flags that decide which arrays are read
            // below. Extra carries the tag into the record.
            var meshData = GetMetadata(graphicsDevice, geometry, exportOptions);
            meshData.Extra = tag;

            var indexBuffer = geometry.IndexBufferView.Value.Buffer;
            // The index buffer is read whole and cut to IndexCount.
            var indices = graphicsDevice.CommandEncoder.EnqueueReadbackTask("Read indices", ctx => ctx.ReadbackPipeline.ReadBufferDebug<int>(indexBuffer));
            Array.Resize(ref indices, meshData.IndexCount);
            var positions = ReadAttribute<Vector3>(graphicsDevice, geometry, "POSITION", meshData.VertexCount);

            Vector3[] normals = null;
            // Normals are read back unless ForceGenerate is set, and computed when forced or when
            // the geometry has no NORMAL view. The triangle count is IndexCount / 3, so 36 indices
            // give 12 triangles.
            if (meshData.HasNormals != 0)
            {
                if (exportOptions.normals != AttributeGeneration.ForceGenerate)
                    normals = ReadAttribute<Vector3>(graphicsDevice, geometry, "NORMAL", meshData.VertexCount);
                if (normals == null)
                {
                    normals = new Vector3[meshData.VertexCount];
                    Pinned(indices, positions, normals, null, null, null,
                        (i, p, n, t, tg, bt) => MeshProcUtils.ComputeNormals(i, meshData.IndexCount / 3, p, (int)exportOptions.normalFlags, n));
                }
            }

            // Texture coordinates are never generated. Without a TEXCOORD view the array stays
            // null and nothing is written for it.
            Vector2[] texCoords = meshData.HasTexCoord != 0 ? ReadAttribute<Vector2>(graphicsDevice, geometry, "TEXCOORD", meshData.VertexCount) : null;

            Vector3[] tangents = null, binormals = null;
            // Tangents and binormals are replaced together when either is missing or generation is
            // forced. The computation takes the normals and texture coordinates prepared above.
            if (meshData.HasTangent != 0)
            {
                if (exportOptions.tangents != AttributeGeneration.ForceGenerate)
                {
                    tangents = ReadAttribute<Vector3>(graphicsDevice, geometry, "TANGENT", meshData.VertexCount);
                    binormals = ReadAttribute<Vector3>(graphicsDevice, geometry, "BINORMAL", meshData.VertexCount);
                }
                if (tangents == null || binormals == null)
                {
                    tangents = new Vector3[meshData.VertexCount];
                    binormals = new Vector3[meshData.VertexCount];
                    Pinned(indices, positions, normals, texCoords, tangents, binormals,
                        (i, p, n, t, tg, bt) => MeshProcUtils.ComputeTangentFrame(i, meshData.IndexCount / 3, p, n, t, meshData.VertexCount, tg, bt));
                }
            }

            // The positions are scanned for a box when ForceBoundingGeneration is set or the
            // geometry carries no box.
            meshData.BoundingBox = exportOptions.ForceBoundingGeneration || !geometry.BoundingBox.HasValue
                ? BoundsBuilders.BoundingBoxFromPointList(positions)
                : geometry.BoundingBox.Value;

            byte[] payload;
            // The payload holds indices, positions, normals, texture coordinates, tangents and
            // binormals, in that order, with no lengths stored. Their sizes follow only from the
            // counts in MeshData and from which arrays are present.
            using (var stream = new MemoryStream())
            {
                stream.Write(Utilities.ToByteArray(indices), 0, indices.Length * sizeof(int));
                stream.Write(Utilities.ToByteArray(positions), 0, positions.Length * Utilities.SizeOf<Vector3>());
                if (normals != null)
                    stream.Write(Utilities.ToByteArray(normals), 0, normals.Length * Utilities.SizeOf<Vector3>());
                if (texCoords != null)
                    stream.Write(Utilities.ToByteArray(texCoords), 0, texCoords.Length * Utilities.SizeOf<Vector2>());
                if (tangents != null)
                {
                    stream.Write(Utilities.ToByteArray(tangents), 0, tangents.Length * Utilities.SizeOf<Vector3>());
                    stream.Write(Utilities.ToByteArray(binormals), 0, binormals.Length * Utilities.SizeOf<Vector3>());
                }
                payload = stream.ToArray();
            }

            if (exportOptions.compressor == Compressor.Lzf)
            {
                // The output buffer is 1.5 times the input plus 64 bytes, for example 1564 bytes
                // for a 1000-byte payload. It is then cut to the length Compress returns.
                var compressed = new byte[payload.Length + payload.Length / 2 + 64];
                int length = lzfCodec.Compress(payload, payload.Length, compressed, compressed.Length);
                Array.Resize(ref compressed, length);
                payload = compressed;
            }
            else if (exportOptions.compressor == Compressor.Snappy)
            {
                payload = SnappyCodec.Compress(payload, 0, payload.Length);
            }

            // The record is MeshData followed by the payload. MeshData is never compressed, so its
            // fixed-size block can be read before the payload.
            var record = new byte[Utilities.SizeOf<MeshData>() + payload.Length];
            Utilities.ToByteArray(new[] { meshData }).CopyTo(record, 0);
            payload.CopyTo(record, Utilities.SizeOf<MeshData>());
            return record;
        }

        /// <summary>
        /// Pinned ignores the int that the action returns.
        /// </summary>
        private delegate int PinnedAction(IntPtr indices, IntPtr positions, IntPtr normals, IntPtr texCoords, IntPtr tangents, IntPtr binormals);

        /// <summary>
        /// Pins each non-null array while the action runs. A null array reaches the action as
        /// IntPtr.Zero, the default value in pointers. The finally block frees every handle that
        /// was allocated, even if pinning a later array or the action throws.
        /// </summary>
        private static void Pinned(int[] indices, Vector3[] positions, Vector3[] normals, Vector2[] texCoords, Vector3[] tangents, Vector3[] binormals, PinnedAction action)
        {
            var arrays = new object[] { indices, positions, normals, texCoords, tangents, binormals };
            var handles = new GCHandle[arrays.Length];
            var pointers = new IntPtr[arrays.Length];
            try
            {
                for (int i = 0; i < arrays.Length; i++)
                {
                    if (arrays[i] != null)
                    {
                        handles[i] = GCHandle.Alloc(arrays[i], GCHandleType.Pinned);
                        pointers[i] = handles[i].AddrOfPinnedObject();
                    }
                }
                action(pointers[0], pointers[1], pointers[2], pointers[3], pointers[4], pointers[5]);
            }
            finally
            {
                for (int i = 0; i < handles.Length; i++)
                {
                    if (handles[i].IsAllocated)
                        handles[i].Free();
                }
            }
        }
	}
}
