using System;
using SeldaVik.Core;
using SeldaVik.Core.Graphics.Geometry;
using SeldaVik.Graphics.Direct3D11;
using SharpDX;
using Xunit;

namespace SeldaVik.Tests
{
	public class NativeLibraryTests
	{
		private static readonly Vector3 Tolerance = new Vector3(1e-5f);

		// The appender's arrays go to the mesh library as GeometryFactory.FromTriangleAppender hands them.
		private static unsafe Vector3[] Normals(TriangleGeometryAppender appender, MeshProcUtils.NormalsFlags flags)
		{
			var normals = new Vector3[appender.TotalVertexCount];
			fixed (int* indices = appender.Indices)
			fixed (Vector3* positions = appender.Positions)
			fixed (Vector3* n = normals)
				Assert.Equal(0, MeshProcUtils.ComputeNormals((System.IntPtr)indices, appender.TotalIndexCount / 3, (System.IntPtr)positions, (int)flags, (System.IntPtr)n));
			return normals;
		}

		[Fact]
		public unsafe void MeshLibraryGivesAFlatQuadItsNormalAndTangentFrame()
		{
			// A unit quad in the XY plane, counter-clockwise seen from +Z, u along +X and v along +Y.
			var appender = new TriangleGeometryAppender();
			foreach (var corner in new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 1) })
				appender.AppendVertex(new Vector3(corner, 0), Vector3.Zero, corner);
			appender.AppendTriangle(new Int3(0, 1, 2));
			appender.AppendTriangle(new Int3(0, 2, 3));

			Assert.All(Normals(appender, MeshProcUtils.NormalsFlags.ClockWise), n => Assert.True(Vector3.NearEqual(-Vector3.UnitZ, n, Tolerance), n.ToString()));
			var normals = Normals(appender, MeshProcUtils.NormalsFlags.Angle);
			Assert.All(normals, n => Assert.True(Vector3.NearEqual(Vector3.UnitZ, n, Tolerance), n.ToString()));

			var tangents = new Vector3[4];
			var bitangents = new Vector3[4];
			fixed (int* indices = appender.Indices)
			fixed (Vector3* positions = appender.Positions)
			fixed (Vector3* n = normals)
			fixed (Vector2* uv = appender.TextureCoordinates)
			fixed (Vector3* t = tangents)
			fixed (Vector3* b = bitangents)
				Assert.Equal(0, MeshProcUtils.ComputeTangentFrame((System.IntPtr)indices, 2, (System.IntPtr)positions, (System.IntPtr)n, (System.IntPtr)uv, 4, (System.IntPtr)t, (System.IntPtr)b));
			Assert.All(tangents, t => Assert.True(Vector3.NearEqual(Vector3.UnitX, t, Tolerance), t.ToString()));
			Assert.All(bitangents, b => Assert.True(Vector3.NearEqual(Vector3.UnitY, b, Tolerance), b.ToString()));
		}

		// Two faces meet at the origin: one in the XY plane (normal +Z, area 2, corner 90 degrees) and one in the YZ
		// plane (normal +X, area 0.5, corner 45 degrees), so each weighting leans the shared normal its own way.
		[Theory]
		[InlineData(MeshProcUtils.NormalsFlags.Angle, 0.5f)]
		[InlineData(MeshProcUtils.NormalsFlags.Area, 0.25f)]
		[InlineData(MeshProcUtils.NormalsFlags.NoWeight, 1f)]
		public void MeshLibraryWeighsFaceNormalsAsTheFlagsAsk(MeshProcUtils.NormalsFlags flags, float xOverZ)
		{
			var appender = new TriangleGeometryAppender();
			foreach (var p in new[] { new Vector3(0, 0, 0), new Vector3(4, 0, 0), new Vector3(0, 1, 0), new Vector3(0, 1, 1) })
				appender.AppendVertex(p, Vector3.Zero, Vector2.Zero);
			appender.AppendTriangle(new Int3(0, 1, 2));
			appender.AppendTriangle(new Int3(0, 2, 3));

			var shared = Normals(appender, flags)[0];

			Assert.True(Vector3.NearEqual(Vector3.Normalize(new Vector3(xOverZ, 0, 1)), shared, Tolerance), shared.ToString());
		}
	}
}
