/*
 * Builds a GPU geometry from the CPU arrays of a triangle appender. Each array is pinned so its
 * address can feed immutable buffer creation, and tangents and binormals are optionally computed
 * from the same pinned data. The buffers are wrapped in a Geometry with a matching preset layout,
 * a cached binding id and bounds over the positions. The caller owns the buffers through the
 * returned disposer.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using SharpDX;
using SharpDX.Direct3D;
using SeldaVik.Core;
using SeldaVik.Core.Graphics.Geometry;

namespace SeldaVik.Graphics.Direct3D11
{
	public partial class GeometryFactory
	{
		/// <summary>
		/// Uploads what the appender holds into immutable buffers, one buffer per attribute:
		/// positions, normals and texture coordinates, and tangents and binormals when
		/// buildTangents is set. Disposing resourceDisposer releases the buffers.
		/// </summary>
		public Geometry FromTriangleAppender(TriangleGeometryAppender appender, bool buildTangents, out IDisposable resourceDisposer)
		{
			var factory = graphicsDevice.ResourceFactory;
			int vertexCount = appender.TotalVertexCount;
			int indexCount = appender.TotalIndexCount;

			var buffers = new List<ImmutableVertexBuffer>();
			ImmutableIndexBuffer indexBuffer;

			// The pins last only while buffers are created and tangents computed. The finally
			// block releases them even if a creation throws. Only the first vertexCount or
			// indexCount elements are used.
			var indicesHandle = GCHandle.Alloc(appender.Indices, GCHandleType.Pinned);
			var positionsHandle = GCHandle.Alloc(appender.Positions, GCHandleType.Pinned);
			var normalsHandle = GCHandle.Alloc(appender.Normals, GCHandleType.Pinned);
			var texCoordsHandle = GCHandle.Alloc(appender.TextureCoordinates, GCHandleType.Pinned);
			try
			{
				indexBuffer = factory.CreateImmutableIndexBuffer(indicesHandle.AddrOfPinnedObject(), indexCount, true);
				// The order in which buffers are added becomes the view order passed to Geometry:
				// positions, normals, texture coordinates, then tangents and binormals. This
				// follows the attribute order named by the preset.
				buffers.Add(factory.CreateImmutableVertexBuffer(SharpDX.Utilities.SizeOf<Vector3>(), vertexCount, positionsHandle.AddrOfPinnedObject()));
				buffers.Add(factory.CreateImmutableVertexBuffer(SharpDX.Utilities.SizeOf<Vector3>(), vertexCount, normalsHandle.AddrOfPinnedObject()));
				buffers.Add(factory.CreateImmutableVertexBuffer(SharpDX.Utilities.SizeOf<Vector2>(), vertexCount, texCoordsHandle.AddrOfPinnedObject()));

				if (buildTangents)
				{
					// Tangents and binormals go into fresh arrays that live only until they are
					// uploaded. The triangle count is indexCount / 3.
					var tangents = new Vector3[vertexCount];
					var binormals = new Vector3[vertexCount];
					var tangentsHandle = GCHandle.Alloc(tangents, GCHandleType.Pinned);
					var binormalsHandle = GCHandle.Alloc(binormals, GCHandleType.Pinned);
					try
					{
						MeshProcUtils.ComputeTangentFrame(
							indicesHandle.AddrOfPinnedObject(), indexCount / 3,
							positionsHandle.AddrOfPinnedObject(), normalsHandle.AddrOfPinnedObject(), texCoordsHandle.AddrOfPinnedObject(), vertexCount,
							tangentsHandle.AddrOfPinnedObject(), binormalsHandle.AddrOfPinnedObject());

						buffers.Add(factory.CreateImmutableVertexBuffer(SharpDX.Utilities.SizeOf<Vector3>(), vertexCount, tangentsHandle.AddrOfPinnedObject()));
						buffers.Add(factory.CreateImmutableVertexBuffer(SharpDX.Utilities.SizeOf<Vector3>(), vertexCount, binormalsHandle.AddrOfPinnedObject()));
					}
					finally
					{
						tangentsHandle.Free();
						binormalsHandle.Free();
					}
				}
			}
			finally
			{
				indicesHandle.Free();
				positionsHandle.Free();
				normalsHandle.Free();
				texCoordsHandle.Free();
			}

			// The disposer captures the index buffer and the list, so it releases every buffer
			// added above.
			resourceDisposer = new DelegateDisposable(() =>
			{
				indexBuffer.Dispose();
				foreach (var buffer in buffers)
					buffer.Dispose();
			});

			var layout = GeometryLayout.AsPreset(
				buildTangents ? VertexLayoutPreset.Position3_Normal3_UV2_TBN3_Array : VertexLayoutPreset.Position3_Normal3_UV2,
				VertexLayoutPacking.Array);
			// The cache hands back a binding id for this layout, so geometries with the same
			// preset get the same id.
			var layoutId = geometryBindingCache.GetBindingId(layout);

			var views = new VertexBufferReadView[buffers.Count];
			for (int i = 0; i < views.Length; i++)
				views[i] = buffers[i];

			return new Geometry(PrimitiveTopology.TriangleList, layout, layoutId, indexBuffer, Bounds(appender.Positions, vertexCount), views);
		}

		/// <summary>
		/// The box around the first vertexCount positions, or none when there are no vertices.
		/// </summary>
		internal static BoundingBox? Bounds(Vector3[] positions, int vertexCount)
		{
			// Bounds starts from the first position and widens component by component. For
			// example, (0,0,0) and (2,-1,3) give a min of (0,-1,0) and a max of (2,0,3).
			if (vertexCount == 0)
				return null;

			var min = positions[0];
			var max = positions[0];
			for (int i = 1; i < vertexCount; i++)
			{
				min = Vector3.Min(min, positions[i]);
				max = Vector3.Max(max, positions[i]);
			}
			return new BoundingBox(min, max);
		}
	}
}
