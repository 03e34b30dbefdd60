/*
 * xUnit tests for the Direct3D 11 graphics layer: geometry builders and appenders, buffer
 * descriptions, depth format mapping, binding tables, vertex views, aspect fitting, shader
 * permutations, the water simulation's result, cloth constraints and collision flags. Geometry
 * tests go through Build, which also checks the winding of every triangle. A few tests create a
 * real Direct3D 11 device with the blank shaders from GraphicsBTests, so they depend on device
 * creation succeeding on the test machine.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Graphics.Geometry;
using SeldaVik.Core.Maths;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Algorithms;
using SeldaVik.Graphics.Direct3D11.Flex;
using SeldaVik.Graphics.Direct3D11.Flex.Interop;
using SeldaVik.Graphics.Direct3D11.GpuGeometry;
using SeldaVik.Graphics.Direct3D11.LowLevel;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using Xunit;

namespace SeldaVik.Tests
{
	public class GraphicsATests
	{
		/// <summary>
		/// Runs a builder into lists and checks that every triangle is clockwise seen from the side
		/// its normals point to, as Direct3D culls by default.
		/// </summary>
		static void Build<T>(IGeometryBuilder<T> builder, T descriptor, out List<Vector3> positions, out List<Int3> triangles)
			where T : PrimitiveDescriptorBase
		{
			var p = new List<Vector3>();
			var n = new List<Vector3>();
			var t = new List<Int3>();
			// The vertex callback fills positions and normals together, so index i in both lists
			// is the same vertex. Texture coordinates are dropped.
			builder.Construct(descriptor, (position, normal, uv) => { p.Add(position); n.Add(normal); }, t.Add);

			foreach (var triangle in t)
			{
				// The cross product of edges X to Y and X to Z points toward a viewer who sees the
				// triangle counter-clockwise. A clockwise triangle seen from its normals' side
				// gives a vector opposite their sum, so the dot product must not be positive.
				// Zero, from a degenerate triangle or zero normals, also passes.
				var facing = Vector3.Cross(p[triangle.Y] - p[triangle.X], p[triangle.Z] - p[triangle.X]);
				var normal = n[triangle.X] + n[triangle.Y] + n[triangle.Z];
				Assert.True(Vector3.Dot(facing, normal) <= 0.0f, "a triangle faces against its normals");
			}
			positions = p;
			triangles = t;
		}

		[Fact]
		public void BoxBuilderMakesTwoTrianglesPerSideWithinItsSize()
		{
			List<Vector3> positions;
			List<Int3> triangles;
			var box = new Box(new Vector3(2, 4, 6));
			Build(new BoxBuilder(), box, out positions, out triangles);

			// 24 vertices instead of 8 means each of the 6 sides has its own 4 corners, with 6 × 2
			// = 12 triangles and 36 indices. Size 2, 4, 6 is centred on the origin, so the bounds
			// run from minus to plus half of it.
			Assert.Equal(24, positions.Count);
			Assert.Equal(12, triangles.Count);
			var info = new BoxBuilder().GetPrimitiveInfo(box);
			Assert.Equal(new BoundingBox(new Vector3(-1, -2, -3), new Vector3(1, 2, 3)), info.Bounds);
			Assert.Equal(36, info.IndexCount);
		}

		/// <summary>
		/// Each subdivision splits every triangle into four: 20, 80, 320 faces. The vertex count 10
		/// × 4ⁿ + 2 gives 12, 42, 162, which holds only if neighbouring triangles share their edge
		/// midpoints.
		/// </summary>
		[Theory]
		[InlineData(0, 12, 20)]
		[InlineData(1, 42, 80)]
		[InlineData(2, 162, 320)]
		public void IcoSphereSubdivisionSharesEdgeMidpoints(int subdivisions, int vertexCount, int triangleCount)
		{
			List<Vector3> positions;
			List<Int3> triangles;
			Build(new IcoSphereBuilder(), new IcoSphere { Radius = 2, Subdivisions = subdivisions }, out positions, out triangles);

			Assert.Equal(vertexCount, positions.Count);
			Assert.Equal(triangleCount, triangles.Count);
			// Every vertex, midpoints included, must lie on the radius to four decimal places.
			Assert.All(positions, p => Assert.Equal(2.0f, p.Length(), 4));
		}

		[Fact]
		public void DodecahedronHasTwelveFlatPentagons()
		{
			List<Vector3> positions;
			List<Int3> triangles;
			Build(new DodecahedronBuilder(), new Dodecahedron(), out positions, out triangles);

			// 12 pentagons of 5 unshared vertices give 60 vertices; 3 triangles per pentagon give
			// 36.
			Assert.Equal(60, positions.Count);
			Assert.Equal(36, triangles.Count);
		}

		[Fact]
		public void CappedCylinderAddsAFanAtEachEnd()
		{
			List<Vector3> positions;
			List<Int3> triangles;
			var cylinder = new Cylinder { ResolutionX = 8, ResolutionY = 2, Caps = true, Center = false, Axis = Axis.Z };
			Build(new CylinderBuilder(), cylinder, out positions, out triangles);

			// 9 × 3 fits 3 rings of 9 vertices around the side for 2 rows, plus 10 vertices per
			// cap. The side has 8 × 2 cells of two triangles, and each cap adds an 8-triangle fan.
			Assert.Equal(9 * 3 + 2 * 10, positions.Count);
			Assert.Equal(8 * 2 * 2 + 2 * 8, triangles.Count);
			// With Center false, every vertex must stay within 0 to 1 along Z instead of spreading
			// around the origin.
			Assert.All(positions, p => Assert.InRange(p.Z, 0.0f, 1.0f));
		}

		[Fact]
		public void AppendersGrowPastTheirFirstArraysAndResetToEmpty()
		{
			// 100 vertices and triangles drive the appender past its starting arrays, and the
			// counts and earlier contents must survive the growth.
			var appender = new TriangleGeometryAppender();
			for (int i = 0; i < 100; i++)
			{
				appender.AppendVertex(new Vector3(i, 0, 0), Vector3.UnitZ, Vector2.Zero);
				appender.AppendTriangle(new Int3(i, i + 1, i + 2));
			}

			Assert.Equal(100, appender.TotalVertexCount);
			Assert.Equal(300, appender.TotalIndexCount);
			Assert.Equal(99, appender.Positions[99].X);
			// Triangle i stores its indices at 3i to 3i + 2, so the last one, i = 99, sits at 297
			// to 299.
			Assert.Equal(new[] { 99, 100, 101 }, new[] { appender.Indices[297], appender.Indices[298], appender.Indices[299] });

			appender.Reset();
			Assert.Equal(0, appender.TotalVertexCount);
			Assert.Equal(0, appender.TotalIndexCount);

			var quads = new QuadGeometryAppender();
			for (int i = 0; i < 70; i++)
				quads.AppendFace(new Int4(i));
			Assert.Equal(70, quads.TotalFaceCount);
			Assert.Equal(new Int4(69), quads.Indices[69]);
		}

		/// <summary>
		/// Sizes round up to whole 16-byte registers: 1 gives 16, 16 stays 16, and 20 gives 32.
		/// </summary>
		[Theory]
		[InlineData(1, 16)]
		[InlineData(16, 16)]
		[InlineData(20, 32)]
		public void ConstantBufferSizeIsWholeRegisters(int size, int expected)
		{
			var dynamic = BufferDescriptionUtilities.ConstantBuffer(size, ResourceUsage.Dynamic);
			var immutable = BufferDescriptionUtilities.ConstantBuffer(size, ResourceUsage.Immutable);

			Assert.Equal(expected, dynamic.SizeInBytes);
			Assert.Equal(BindFlags.ConstantBuffer, dynamic.BindFlags);
			// The dynamic buffer gets CPU write access; the immutable one gets none.
			Assert.Equal(CpuAccessFlags.Write, dynamic.CpuAccessFlags);
			Assert.Equal(CpuAccessFlags.None, immutable.CpuAccessFlags);
		}

		[Fact]
		public void RawBufferTakesItsFlagsFromTheBinding()
		{
			var indirect = BufferDescriptionUtilities.DefaultRawBuffer(18,
				new RawBufferBinding(RawBufferReadFlags.ShaderView | RawBufferReadFlags.IndirectArgument, RawBufferWriteMode.UnorderedView),
				ResourceUsage.Default);

			// 18 bytes round up to 20, the next multiple of 4, since raw views address 32-bit
			// words.
			Assert.Equal(20, indirect.SizeInBytes);
			// The indirect argument read flag shows up only in the option flags, not as a bind
			// flag.
			Assert.Equal(BindFlags.ShaderResource | BindFlags.UnorderedAccess, indirect.BindFlags);
			Assert.Equal(ResourceOptionFlags.BufferAllowRawViews | ResourceOptionFlags.DrawIndirectArguments, indirect.OptionFlags);

			var vertices = BufferDescriptionUtilities.DefaultRawBuffer(16,
				new RawBufferBinding(RawBufferReadFlags.VertexBuffer, RawBufferWriteMode.StreamOutput), ResourceUsage.Default);
			// Without indirect arguments, only the raw views option remains.
			Assert.Equal(BindFlags.VertexBuffer | BindFlags.StreamOutput, vertices.BindFlags);
			Assert.Equal(ResourceOptionFlags.BufferAllowRawViews, vertices.OptionFlags);
		}

		/// <summary>
		/// A depth format and the typeless format behind it must map to the same depth view format.
		/// </summary>
		[Theory]
		[InlineData(Format.D24_UNorm_S8_UInt, DepthFormat.d24s8)]
		[InlineData(Format.R24G8_Typeless, DepthFormat.d24s8)]
		[InlineData(Format.R32_Typeless, DepthFormat.d32)]
		[InlineData(Format.D16_UNorm, DepthFormat.d16)]
		public void DepthViewFormatComesFromViewOrTypelessFormats(Format format, DepthFormat expected)
		{
			Assert.Equal(expected, format.GetDepthViewFormat());
		}

		[Fact]
		public void ColorFormatHasNoDepthView()
		{
			// A colour format has no depth view, so the lookup throws instead of returning a
			// default.
			Assert.Throws<ArgumentException>(() => Format.R8G8B8A8_UNorm.GetDepthViewFormat());
		}

		[Fact]
		public void EqualFrameBufferDescriptionsAreOneKey()
		{
			var keys = new HashSet<FrameBufferDescription>
			{
				new FrameBufferDescription(new Size2(64, 32), MsaaSampleCount.One, DepthFormat.d24s8, false, Format.R8G8B8A8_UNorm),
				new FrameBufferDescription(new Size2(64, 32), MsaaSampleCount.One, DepthFormat.d24s8, false, Format.R8G8B8A8_UNorm),
			};

			// Two separately built, equal descriptions must hash and compare equal, so the set
			// keeps only one.
			Assert.Single(keys);
		}

		[Fact]
		public unsafe void BindingTablePutsEachResourceInItsEntry()
		{
			// Entries are numbered in the order they are added. Shader resources at slots 0 and 1
			// are entry 0, the constant buffer at slot 1 is entry 1, and the sampler at slot 3 is
			// entry 2. The compute write entry goes to the separate write view list as its entry
			// 0. The sampler's pointer is fixed at build time, so it needs no Set call.
			var table = new ResourceBindingTableBuilder()
				.AddShaderResourcesEntry(0, 2, ResourceBindingStageFlags.Pixel)
				.AddConstantBufferEntry(1, 1, ResourceBindingStageFlags.Pixel)
				.AddStaticSamplerEntry(new IntPtr(7), 3, ResourceBindingStageFlags.Pixel)
				.AddComputeWriteEntry(2, 1)
				.Build();
			try
			{
				// Set calls take the entry, then the index within it. Only index 1 of entry 0 is
				// filled, so index 0 must stay zero.
				table.SetShaderResource(0, 1, new IntPtr(5));
				table.SetConstantBuffer(0, 0, new IntPtr(6));
				table.SetWriteView(0, 0, new IntPtr(8), 4);

				Assert.Equal(2, table.Bindings[0].Count);
				Assert.Equal(new IntPtr(5), table.Bindings[0].Resources[1]);
				Assert.Equal(IntPtr.Zero, table.Bindings[0].Resources[0]);
				Assert.Equal(1, table.Bindings[1].BeginSlot);
				Assert.Equal(new IntPtr(6), table.Bindings[1].Resources[0]);
				Assert.Equal(3, table.Bindings[2].BeginSlot);
				Assert.Equal(new IntPtr(7), table.Bindings[2].Resources[0]);
				Assert.Equal(new IntPtr(8), table.WriteViewBindings[0].Resources[0]);
				Assert.Equal(4, table.WriteViewBindings[0].InitialCount[0]);
			}
			finally
			{
				// Disposed in finally, so the table is released even when an assertion fails.
				table.Dispose();
			}
		}

		[Fact]
		public void GeometryViewSlotsKeepPointerAndStride()
		{
			var view = new GeometryView();
			view.SetVertexBuffer(0, new IntPtr(1), 12);
			// Slots run from 0 to 7, each with its own stride, so 8 is out of range.
			view.SetVertexBuffer(7, new IntPtr(2), 8);

			Assert.Equal(new IntPtr(1), view.VertexBuffers.vb0);
			Assert.Equal(12, view.Strides.vb0);
			Assert.Equal(new IntPtr(2), view.VertexBuffers.vb7);
			Assert.Equal(8, view.Strides.vb7);
			Assert.Throws<ArgumentOutOfRangeException>(() => view.SetVertexBuffer(8, IntPtr.Zero, 0));
		}

		[Fact]
		public void GpuGeometryKeepsTheObjectIdInTheSlotItsLayoutReads()
		{
			using (var device = new Direct3D11GraphicsDevice(new GraphicsBTests.BlankShaders(), DeviceCreationFlags.BgraSupport, new GraphicsDeviceConfiguration()))
			using (var data = new GeometryVertexData(device, new GpuGeometryDescription { MaxVertexCount = 4, EnableTexCoord = true, EnableObjectId = true }))
			using (var counts = new ReadWriteRawBuffer(device.ResourceFactory.CreateWriteableRawBuffer(64,
				new RawBufferBinding(RawBufferReadFlags.ShaderView | RawBufferReadFlags.IndirectArgument, RawBufferWriteMode.UnorderedView))))
			{
				var views = data.GetVertexViews(counts);

				// With texture coordinates and object ids both enabled, the object id must be in
				// view 2 and the texture coordinate in view 3.
				Assert.Same(data.GetVertexBuffer(GeometryVertexAttribute.ObjectId).ReadView, views[2].ShaderReadView);
				Assert.Same(data.GetVertexBuffer(GeometryVertexAttribute.Texcoord).ReadView, views[3].ShaderReadView);
			}
		}

		[Fact]
		public void FittedRectangleKeepsTheContentAspectCentered()
		{
			// The content is scaled to fit and centred. 200×100 into 100×100 gives 100×50 at y 25;
			// 10×10 into 200×100 scales up to 100×100 at x 50.
			Assert.Equal(new RectangleF(0, 25, 100, 50), AspectRatios.FitRectangle(new Size2(200, 100), new Size2(100, 100)));
			Assert.Equal(new RectangleF(50, 0, 100, 100), AspectRatios.FitRectangle(new Size2(10, 10), new Size2(200, 100)));
		}

		[Fact]
		public void ShaderPermutationsCoverEverySwitchAfterTheFixedMacros()
		{
			// The fixed macro never varies. The bool macro present or absent, the zero-one macro
			// at 0 or 1, and one value per enum member multiply to 2 × 2 × members.
			var permutations = ShaderPermutationGenerator.Generate(
				new ShaderMacroAttribute("FIXED", "1"),
				new ShaderBoolMacro("DEFINED"),
				new ShaderBoolMacro("ZERO_ONE", ShaderBoolMacro.Mode.ZeroOne),
				new ShaderEnumMacroRange("PACKING", typeof(SeldaVik.Graphics.VertexLayoutPacking)));

			int packings = Enum.GetValues(typeof(SeldaVik.Graphics.VertexLayoutPacking)).Length;
			Assert.Equal(2 * 2 * packings, permutations.Count);
			Assert.All(permutations, macros => Assert.Equal("FIXED", macros[0].Name));
			// DEFINED appears in exactly half the permutations, so the other half must leave it
			// out instead of defining it as 0.
			Assert.Equal(permutations.Count / 2, permutations.Count(macros => macros.Any(m => m.Name == "DEFINED")));
			Assert.All(permutations, macros => Assert.Contains(macros, m => m.Name == "ZERO_ONE" && (m.Definition == "0" || m.Definition == "1")));
			// Joining each list into name=value pairs shows that no two permutations are the same.
			Assert.Equal(permutations.Count, permutations.Select(macros => string.Join(";", macros.Select(m => m.Name + "=" + m.Definition))).Distinct().Count());
		}

		[Fact]
		public void WaterResultIsTheStateTheLastIterationWrote()
		{
			using (var device = new Direct3D11GraphicsDevice(new GraphicsBTests.BlankShaders(), DeviceCreationFlags.BgraSupport, new GraphicsDeviceConfiguration()))
			using (var emitter = device.ResourceFactory.CreateRenderTarget(new Size2(4, 4), Format.R8G8B8A8_UNorm))
			using (var simulation = new SimpleWaterSimulation(device, device.ShaderCollectionFactory.CreateShaderCollection(() => new SimpleWaterSimulationShaders(device))))
			{
				simulation.SetSize(new Size2(4, 4));
				// The state targets are read from a private field before Apply. With one
				// iteration, Result must be state 0's read view.
				var states = (RenderTargetWithReadView[])typeof(SimpleWaterSimulation).GetField("resources", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(simulation);
				var written = states[0].ReadView;
				simulation.Apply(device.GraphicsContext, emitter.AcquireReadView(), 1);

				Assert.Same(written, simulation.Result);
			}
		}

		[Fact]
		public void ClothSharedEdgeGivesOneStretchAndABendAcrossIt()
		{
			// Two triangles share edge 1–2. Their 5 distinct edges give 5 stretch constraints, and
			// a single bend links the vertices opposite the shared edge, 0 and 3.
			var mesh = new ClothMesh(new Vector3[4], new[] { new Int3(0, 1, 2), new Int3(1, 3, 2) });
			var constraints = Enumerable.Range(0, mesh.constraints.Count).Select(i => mesh.constraints[i]).ToList();

			Assert.Equal(5, constraints.Count(c => c.Kind == ClothConstraintKind.Stretch));
			var bend = Assert.Single(constraints, c => c.Kind == ClothConstraintKind.Bend);
			Assert.Equal(new[] { 0, 3 }, new[] { bend.Index0, bend.Index1 }.OrderBy(i => i));
		}

		[Fact]
		public void CollisionFlagsCarryShapeTypeAndEnabledChannels()
		{
			var box = new CollisionObject(new BoxShape(Vector3.One), Vector3.Zero, Quaternion.Identity);
			box.CollisionChannels.Channel1 = false;

			// The flags combine the shape type with bits for the enabled channels. With channel 1
			// off, they must equal exactly the value shown.
			Assert.Equal((int)CollisionShapeType.Box | 0x7D000000, (int)box.Flags);
		}
	}
}
