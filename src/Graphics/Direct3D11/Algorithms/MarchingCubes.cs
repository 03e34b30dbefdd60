/*
 * Runs GPU marching cubes over a 3D density texture and exposes the triangles as a drawable
 * geometry. SetSize allocates the position and normal buffers and builds the geometry, and
 * SetTarget picks the volume and threshold; Apply does nothing until both have been called. Apply
 * fills a constant buffer and runs the generate pass with a counter reset to zero. It then copies
 * that counter into the draw arguments buffer, and a second pass turns it into the arguments that
 * the geometry's vertex views read.
 */
using System;
using System.Runtime.InteropServices;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SharpDX;
using SharpDX.Direct3D;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11.Algorithms
{
	/// <summary>
	/// Extracts the surface where a density volume crosses a target value. Every cell between
	/// eight voxels appends up to five triangles (positions and normals) to GPU buffers; the
	/// geometry draws them with a vertex count that stays on the GPU.
	/// </summary>
	[ComVisible(false)]
	public class MarchingCubes : IDisposable
	{
		/// <summary>
		/// Upper bound of the output, so a large volume does not reserve 15 vertices per cell.
		/// </summary>
		private const int MaxVertexCount = 3 * 1024 * 1024;
		/// <summary>
		/// One float3 per vertex; positions and normals each use their own buffer with this stride.
		/// </summary>
		private const int VertexSize = 3 * sizeof(float);
		/// <summary>
		/// Four ints, the layout of an instanced indirect draw: vertex count, instance count, start
		/// vertex and start instance.
		/// </summary>
		private const int DrawArgumentsSize = 4 * sizeof(int);

		/// <summary>
		/// Sequential layout mirrors the shader's constant buffer: Int3 and float fill the first 16
		/// bytes, Vector3 and uint the next 16, 32 bytes in all.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private struct cbData
		{
			public Int3 CellCount;
			public float Target;
			public Vector3 InverseSize;
			public uint MaxTriangles;
		}

		private Direct3D11GraphicsDevice graphicsDevice;
		private MarchingCubesShaders shaders;
		private DynamicConstantBuffer constantBuffer;

		private ReadWriteRawBuffer positions;
		private ReadWriteRawBuffer normals;
		private ReadWriteRawBuffer drawArguments;
		private StructuredBufferWriteView triangleCounter;

		/// <summary>
		/// Voxel counts per axis; the cell grid is one smaller on each axis.
		/// </summary>
		private Int3 size;
		private int vertexCapacity;
		private Texture3dReadView density;
		private float target;
		private Geometry geometry;

		public Geometry Geometry
		{
			get { return geometry; }
		}

		public MarchingCubes(Direct3D11GraphicsDevice graphicsDevice, MarchingCubesShaders shaders)
		{
			this.graphicsDevice = graphicsDevice;
			this.shaders = shaders;
			this.constantBuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cbData>();

			using (var counterBuffer = graphicsDevice.ResourceFactory.CreateWriteableStructuredBuffer(1, sizeof(int)))
			{
				// Only the counter view is kept; its hidden counter is what CopyStructureCount
				// reads after the generate pass.
				this.triangleCounter = counterBuffer.AcquireWriteView(StructuredBufferWriteViewOption.Counter);
			}

			// Readable as indirect draw arguments and as a shader view, and writable by compute
			// through an unordered view.
			this.drawArguments = new ReadWriteRawBuffer(graphicsDevice.ResourceFactory.CreateWriteableRawBuffer(DrawArgumentsSize,
				new RawBufferBinding(RawBufferReadFlags.ShaderView | RawBufferReadFlags.IndirectArgument, RawBufferWriteMode.UnorderedView)));
		}

		/// <summary>
		/// Resizes the output for a volume of this many voxels; buffers and geometry are only
		/// rebuilt when the size changes.
		/// </summary>
		public void SetSize(Int3 size)
		{
			// The geometry check makes the first call build the buffers even when the size equals
			// the default all-zero Int3.
			if (size == this.size && geometry != null)
				return;

			this.size = size;
			Utilities.SafeDispose(ref positions);
			Utilities.SafeDispose(ref normals);

			// Counted in long so the product cannot overflow int, with each axis at least one
			// cell; a 64×64×64 volume gives 63³ = 250047 cells, or 3750705 vertices at 15 each,
			// capped to 3145728.
			long cellCount = (long)Math.Max(size.X - 1, 1) * Math.Max(size.Y - 1, 1) * Math.Max(size.Z - 1, 1);
			vertexCapacity = (int)Math.Min(cellCount * 15, MaxVertexCount);

			positions = CreateVertexBuffer(vertexCapacity);
			normals = CreateVertexBuffer(vertexCapacity);

			// Positions and normals come from two separate arrays rather than from one interleaved
			// buffer.
			var geometryLayout = GeometryLayout.AsPreset(VertexLayoutPreset.Position3_Normal3, VertexLayoutPacking.Array);
			geometry = new Geometry(
				PrimitiveTopology.TriangleList,
				geometryLayout,
				graphicsDevice.GeometryBindingCache.GetBindingId(geometryLayout),
				null,
				null,
				GetVertexView(positions),
				GetVertexView(normals));
		}

		public void SetTarget(Texture3dReadView density, float target)
		{
			this.density = density;
			this.target = target;
		}

		public void Apply(Direct3D11GraphicsContext graphicsContext)
		{
			if (density == null || geometry == null)
				return;

			// MaxTriangles lets the shader stop at the buffer capacity; for example 3145728 / 3 =
			// 1048576 triangles.
			var data = new cbData()
			{
				CellCount = new Int3(size.X - 1, size.Y - 1, size.Z - 1),
				Target = target,
				InverseSize = new Vector3(1.0f / size.X, 1.0f / size.Y, 1.0f / size.Z),
				MaxTriangles = (uint)(vertexCapacity / 3)
			};
			graphicsContext.WriteConstantBuffer(constantBuffer, ref data);

			graphicsContext.SetComputeState(shaders.Generate);
			graphicsContext.ResourceBindings.AttachConstantBuffer(constantBuffer, 0, ResourceBindingStageFlags.Compute);
			graphicsContext.ResourceBindings.AttachTextureReadView(density, 0, ResourceBindingStageFlags.Compute);
			graphicsContext.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearClamp), 0, ResourceBindingStageFlags.Compute);
			graphicsContext.ResourceBindings.AttachBufferWriteViewCompute(positions.WriteView, 0);
			graphicsContext.ResourceBindings.AttachBufferWriteViewCompute(normals.WriteView, 1);
			// The counter starts again from zero, so it counts this pass's triangles only.
			graphicsContext.ResourceBindings.AttachBufferWriteViewCompute(triangleCounter, 2, 0);

			graphicsContext.DispatchXYZ(data.CellCount, new Int3(8, 8, 8));

			// The unordered views are unbound so that the same buffers can be bound as vertex
			// buffers later, since Direct3D 11 does not allow a resource to be bound for output
			// and for input at the same time.
			graphicsContext.ResourceBindings.DetachWriteViewCompute(0);
			graphicsContext.ResourceBindings.DetachWriteViewCompute(1);
			graphicsContext.ResourceBindings.DetachWriteViewCompute(2);
			graphicsContext.ResourceBindings.DetachResourceReadView(0, ResourceBindingStageFlags.Compute);

			// Triangle count to vertex draw arguments: count * 3 vertices, one instance.
			graphicsContext.CopyStructureCount(triangleCounter, drawArguments.Buffer, 0);
			graphicsContext.SetComputeState(shaders.BuildDrawArguments);
			graphicsContext.ResourceBindings.AttachBufferWriteViewCompute(drawArguments.WriteView, 0);
			graphicsContext.DispatchX(1);
			graphicsContext.ResourceBindings.DetachWriteViewCompute(0);
		}

		/// <summary>
		/// The byte size is vertexCount × 12; at the cap of 3145728 vertices each buffer takes
		/// 37748736 bytes.
		/// </summary>
		private ReadWriteRawBuffer CreateVertexBuffer(int vertexCount)
		{
			return new ReadWriteRawBuffer(graphicsDevice.ResourceFactory.CreateWriteableRawBuffer(vertexCount * VertexSize,
				new RawBufferBinding(RawBufferReadFlags.VertexBuffer | RawBufferReadFlags.ShaderView, RawBufferWriteMode.UnorderedView)));
		}

		/// <summary>
		/// Both views read their vertex count from offset 0 of the draw arguments buffer, so a draw
		/// uses the count written by the most recent Apply.
		/// </summary>
		private VertexBufferReadView GetVertexView(ReadWriteRawBuffer buffer)
		{
			return new VertexBufferReadView
			{
				Buffer = (SharpDX.Direct3D11.Buffer)buffer.Buffer,
				FirstVertexLocation = 0,
				ShaderReadView = buffer.ReadView,
				VertexCountView = new VertexCounterView
				{
					DispatchBuffer = (SharpDX.Direct3D11.Buffer)drawArguments.Buffer,
					IsInGpuBuffer = true,
					VertexCountLocation = 0
				},
				VertexSize = VertexSize
			};
		}

		/// <summary>
		/// The shaders passed to the constructor are not disposed here.
		/// </summary>
		public void Dispose()
		{
			Utilities.SafeDispose(ref constantBuffer);
			Utilities.SafeDispose(ref positions);
			Utilities.SafeDispose(ref normals);
			Utilities.SafeDispose(ref drawArguments);
			Utilities.SafeDispose(ref triangleCounter);
		}
	}
}
