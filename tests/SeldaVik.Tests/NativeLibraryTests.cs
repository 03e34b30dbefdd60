using System;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using SeldaVik.Core;
using SeldaVik.Core.Graphics.Geometry;
using SeldaVik.Core.Multimedia;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Flex;
using SeldaVik.Graphics.Direct3D11.Flex.Interop;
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

		[Fact]
		public void AudioStandInReadsAWavHeaderAndKeepsTheChannelState()
		{
			// One second of 8 kHz 16-bit mono, after two bytes that the region skips.
			var wav = new MemoryStream();
			var w = new BinaryWriter(wav);
			w.Write((short)0);
			w.Write("RIFF".ToCharArray()); w.Write(36 + 16000); w.Write("WAVEfmt ".ToCharArray());
			w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(8000); w.Write(16000); w.Write((short)2); w.Write((short)16);
			w.Write("data".ToCharArray()); w.Write(16000); w.Write(new byte[16000]);
			var region = new ByteArrayRegion(wav.ToArray()) { Offset = 2, Length = (int)wav.Length - 2 };

			BassInitializerMinim.Initialize();
			var audio = new AudioData(ref region);
			int handle = audio.CreateChannel().Handle;

			Assert.NotEqual(0, handle);
			Assert.Equal(16000, AudioData.Bass.BASS_ChannelGetLength(handle));
			Assert.Equal(1.0, AudioData.Bass.BASS_ChannelBytes2Seconds(handle, 16000));
			Assert.True(AudioData.Bass.BASS_ChannelSetPosition(handle, 0.5));
			Assert.Equal(8000, AudioData.Bass.BASS_ChannelGetPosition(handle));
			Assert.False(AudioData.Bass.BASS_ChannelPause(handle));
			Assert.True(AudioData.Bass.BASS_ChannelPlay(handle, true));
			Assert.True(AudioData.Bass.BASS_ChannelPause(handle));
			Assert.InRange(AudioData.Bass.BASS_ChannelGetPosition(handle), 0, 16000);
			Assert.True(AudioData.Bass.BASS_StreamFree(handle));
			audio.Dispose();
		}

		[Fact]
		public void FlexStandInKeepsTheParticlesWhereTheyWerePut()
		{
			// FlexLibrary's constructor wants a Direct3D device; the library handle is made here as it would make it.
			var desc = FlexInitDescription.Direct3D11;
			var library = (Graphics.Direct3D11.Flex.FlexLibrary)FormatterServices.GetUninitializedObject(typeof(Graphics.Direct3D11.Flex.FlexLibrary));
			typeof(Graphics.Direct3D11.Flex.FlexLibrary).GetField("libraryPointer", BindingFlags.NonPublic | BindingFlags.Instance)
				.SetValue(library, FlexImports.NvFlexInit(120, IntPtr.Zero, ref desc));
			var particles = new[] { new Vector4(1, 2, 3, 1), new Vector4(4, 5, 6, 0.5f), new Vector4(7, 8, 9, 0) };

			using (var solver = new Solver(library, 16, 0, 96, 6, FeatureMode.Default))
			using (var mesh = new TriangleMesh(library))
			{
				solver.InitializeActiveParticles(particles);
				solver.SetActiveCount(3);
				solver.Update(0.016f, 2);
				var after = new Vector4[3];
				solver.GetParticles(after, 3);
				mesh.Update(new[] { Vector3.Zero, Vector3.UnitX, Vector3.UnitY }, new[] { 0, 1, 2 }, 3, 3, new Vector3(-1), new Vector3(2));

				Assert.Equal(particles, after);
				Assert.Equal(new[] { 0, 1, 2 }, solver.GetActiveIndices());
				Assert.Equal(new BoundingBox(new Vector3(-1), new Vector3(2)), mesh.Bounds);
			}
		}
	}
}
