/*
 * Describes the packed mesh format from the export side and decides which vertex attributes an
 * exported mesh will carry. GetMetadata fills a MeshData record with the vertex and index counts,
 * reading them from the GPU when needed. It sets the attribute flags by combining what the
 * geometry has with the AttributeGeneration choices in MeshExportOptions. CalculateMeshSize then
 * gives the record-plus-payload byte size for those flags, using the same per-attribute sizes as
 * the reader.
 */
namespace SeldaVik.Graphics.Direct3D11
{
    using System;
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
	public partial class FlareMeshWriter
	{
		public enum Compressor
		{
			None,
			Lzf,
			Snappy,
		}

		public struct Header
		{
			public FourCC Magic;
			public FourCC Compressor;
			public int MeshCount;
			public int MeshLocationTable;
		}

		/// <summary>
		/// Must stay field for field identical to FlareMeshReader.MeshData, since the reader reads
		/// that struct directly from the stream.
		/// </summary>
		public struct MeshData
		{
			public int VertexCount;
			public int IndexCount;

			public int HasNormals;
			public int HasTexCoord;
			public int HasTangent;

			public BoundingBox BoundingBox;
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

		public enum AttributeGeneration
		{
			Ignore,
			UseExistingOrIgnore,
			GenerateIfMissing,
			ForceGenerate,
		}

		public static readonly FourCC fcc = new FourCC("FLGE");

		public static readonly FourCC nocomp = new FourCC("UNCO");
		public static readonly FourCC snappy = new FourCC("SNPY");
		public static readonly FourCC lzf    = new FourCC("LZFC");

        /// <summary>
        /// Builds the record for one geometry without touching vertex data; counts held in GPU
        /// buffers are fetched through readback tasks on the command encoder.
        /// </summary>
        private static MeshData GetMetadata(Direct3D11GraphicsDevice graphicsDevice, Geometry geometry, MeshExportOptions exportOptions)
        {
            var meshData = new MeshData();

            meshData.VertexCount = graphicsDevice.CommandEncoder.EnqueueReadbackTask("Read vertex count", ctx => geometry.ReadVertexCountDebug(ctx));

            var indices = geometry.IndexBufferView.Value.IndicesView;
            // Index counts stored on the GPU need a readback; otherwise the CPU-side count is used
            // directly.
            if (indices.IsInGpuBuffer)
            {
                meshData.IndexCount = graphicsDevice.CommandEncoder.EnqueueReadbackTask("Read Index count", ctx => ctx.ReadbackPipeline.ReadScalarDebug<int>(geometry.IndexBufferView.Value.IndicesView.DispatchBuffer, geometry.IndexBufferView.Value.IndicesView.IndexCountLocation));
            }
            else
            {
                meshData.IndexCount = geometry.IndexBufferView.Value.IndicesView.IndexCount;
            }

            RawBufferReadView tempReadView;

            // Texcoords are flagged only when the geometry has them and the option is not Ignore;
            // no option value adds them when they are missing.
            meshData.HasTexCoord = geometry.TryGetReadView("TEXCOORD", out tempReadView) && exportOptions.texCoord != AttributeGeneration.Ignore ? 1 : 0;

            meshData.HasNormals = geometry.TryGetReadView("NORMAL", out tempReadView) ? 1 : 0;

            // The option overrides presence: Ignore clears the flag, GenerateIfMissing and
            // ForceGenerate set it, and UseExistingOrIgnore keeps what the geometry has.
            if (exportOptions.normals == AttributeGeneration.Ignore)
            {
                meshData.HasNormals = 0;
            }
            else if (exportOptions.normals == AttributeGeneration.GenerateIfMissing || exportOptions.normals == AttributeGeneration.ForceGenerate)
            {
                meshData.HasNormals = 1;
            }

            meshData.HasTangent = geometry.TryGetReadView("TANGENT", out tempReadView) ? 1 : 0;

            if (exportOptions.tangents == AttributeGeneration.Ignore)
            {
                meshData.HasTangent = 0;
            }
            else if (exportOptions.tangents == AttributeGeneration.GenerateIfMissing || exportOptions.tangents == AttributeGeneration.ForceGenerate)
            {
                meshData.HasTangent = 1;
            }

            // Tangents need both normals and texcoords, so a missing one clears them. For a mesh
            // with NORMAL and TANGENT but no TEXCOORD, even ForceGenerate ends with HasTangent 0.
            if (meshData.HasNormals == 0 || meshData.HasTexCoord == 0)
            {
                meshData.HasTangent = 0;
            }

            return meshData;
        }

        /// <summary>
        /// Uses the reader's sizes: 4 bytes per index, 12 per position and normal, 8 per texcoord
        /// and 24 for the tangent and binormal pair, plus the record itself.
        /// </summary>
        private static int CalculateMeshSize(MeshData meshData)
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

        /// <summary>
        /// GetMetadata reads the three AttributeGeneration fields here.
        /// </summary>
        public struct MeshExportOptions
        {
            public Compressor compressor;
            public AttributeGeneration normals;
            public AttributeGeneration tangents;
            public AttributeGeneration texCoord;
            public MeshProcUtils.NormalsFlags normalFlags;
            public bool ForceBoundingGeneration;
        }
    }
}
