/*
 * Groups xUnit facts that each pin one behavior of the core library through its public calls:
 * bilinear interpolation, undo, shape equality, package reading, content references, spread
 * maxima, OSC packing, reflection delegate types, spatial trees, camera aiming and generic type
 * resolution while loading a node. The facts share no state and may run in any order. Two of them
 * build their inputs by hand, a raw package stream and a node DTO with a closed generic type name,
 * so that the reader or loader under test has to locate each piece by the offsets or names it is
 * given.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Core.Application;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Commands;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Graphics.Geometry;
using SeldaVik.Core.IO;
using SeldaVik.Core.IO.Package;
using SeldaVik.Core.Library;
using SeldaVik.Core.Logging;
using SeldaVik.Core.Maths;
using SeldaVik.Core.Maths.Animation;
using SeldaVik.Core.Maths.Spatial;
using SeldaVik.Core.Model.Graph;
using SeldaVik.Core.Reflection;
using SeldaVik.Core.Serialization.Graph;
using SeldaVik.Graph.Interface;
using SeldaVik.Graph.Model.Root;
using SeldaVik.Library.Maths;
using SeldaVik.Runtime;
using SeldaVik.Runtime.ControlLayout;
using SeldaVik.Runtime.Graph;
using SeldaVik.Runtime.Timeliner;
using SharpDX;
using Xunit;
using Zio.FileSystems;

namespace SeldaVik.Tests
{
	public class CoreFaultTests
	{
		[Fact]
		public void BiLerpPutsTopLeftAtZeroAndBottomRightAtOne()
		{
			// With corners 1, 2, 3, 4 the fraction (0, 0) must give the first corner and (0, 1)
			// the third, so the second fraction moves from the top pair toward the bottom pair.
			Assert.Equal(1.0f, ValueMap.BiLerp(1.0f, 2.0f, 3.0f, 4.0f, 0.0f, 0.0f));
			Assert.Equal(3.0f, ValueMap.BiLerp(1.0f, 2.0f, 3.0f, 4.0f, 0.0f, 1.0f));
			// The corners form the unit square, so the interpolated point has to equal the
			// fraction itself, (0.25, 0.75).
			Assert.Equal(new Vector2(0.25f, 0.75f), ValueMap.BiLerp(new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1), new Vector2(0.25f, 0.75f)));
		}

		[Fact]
		public void UndoableActionUndoesEachCallToThePreviousValue()
		{
			var stack = new UndoRedoStack();
			int value = 0;
			// Each call to the returned setter is expected to record one undo step starting from
			// the initial value 0.
			var set = stack.CreateUndoableAction(0, v => value = v);
			set(1);
			set(2);

			// After 0→1→2, a single undo has to restore 1, the value before the last call, not the
			// initial 0.
			stack.Undo();

			Assert.Equal(1, value);
		}

		[Fact]
		public void SuperformulasWithOtherShapeValuesDiffer()
		{
			Assert.True(new Superformula2d().Equals(new Superformula2d()));
			// Two default shapes compare equal, so changing M alone must be enough to make Equals
			// return false.
			Assert.False(new Superformula2d().Equals(new Superformula2d { M = 5 }));
		}

		[Fact]
		public void PackageItemInfoIsReadFromItsOwnLocation()
		{
			int headerSize = Marshal.SizeOf<PackageFileHeader>(), entrySize = Marshal.SizeOf<PackageItemLocationEntry>();
			// The stream is laid out as header, one location entry, one info record and then the 3
			// data bytes, so the data starts right after the three fixed-size structs.
			int dataLocation = headerSize + entrySize + Marshal.SizeOf<PackageItemInfo>();
			var id = Guid.NewGuid();
			var stream = new DataStream(dataLocation + 3, true, true);
			// The header points the location table and the info table at two different offsets, so
			// a reader that took the info from anywhere but ItemsInfoLocation would not find the
			// id.
			stream.Write(new PackageFileHeader { Magic = PackageConstants.Magic, Version = PackageConstants.Version1, ItemCount = 1, ItemsDataTableLocation = headerSize, ItemsInfoLocation = headerSize + entrySize });
			stream.Write(new PackageItemLocationEntry { Location = dataLocation, Size = 3 });
			stream.Write(new PackageItemInfo { Id = id, UncompressedLength = 3 });
			stream.WriteRange(new byte[] { 1, 2, 3 });
			// Writing leaves the position at the end; the reader has to start at the header.
			stream.Position = 0;

			using (var reader = new PackageReader(stream))
				Assert.Equal(new byte[] { 1, 2, 3 }, reader.Read(id));
		}

		[Fact]
		public void ReadingAContentRefsResourceTakesNoFurtherReference()
		{
			var fileSystem = new MemoryFileSystem();
			var library = new ContentLibrary();
			library.ChangeFileSystem(fileSystem);
			var item = new ContentItem(null, "/a.txt", Guid.NewGuid(), Guid.NewGuid(), new ContentItemOptions());
			library.AddItem(item);
			ContentPackageWriter.Write(fileSystem, item.GetConvertedPath(), Tuple.Create(item, new byte[] { 1 }));
			var loader = new ContentLoader(library, new IContentItemLoader[] { new CoreContentTests.TextLoader() });
			var itemRef = new ContentItemRef<CoreContentTests.TextAsset>(loader, item.UniqueId);
			// Reading Resource twice must yield the same object, and the single ReleaseId below
			// must then be enough to unload it, which holds only if reading does not add a
			// reference each time.
			Assert.Same(itemRef.Resource, itemRef.Resource);

			loader.ReleaseId(item.UniqueId);

			Assert.False(loader.IsLoaded(item));
		}

		[Fact]
		public void SpreadMaxOverNoCountsOfALongerArrayIsOne()
		{
			// With a count of 0 the expected result is 1, not an element of the array; with a
			// count of 2 it is 6.
			Assert.Equal(1, SpreadUtilities.SpreadMax(new[] { 9, 4, 6 }, 1, 0));
			Assert.Equal(6, SpreadUtilities.SpreadMax(new[] { 9, 4, 6 }, 1, 2));
		}

		[Fact]
		public void BundleInsideABundleEndsAtItsOwnLength()
		{
			var inner = new OSCBundle();
			inner.Append(new OSCMessage("/a", 1));
			var outer = new OSCBundle();
			outer.Append(inner);
			outer.Append(new OSCMessage("/b", 2.5f));

			// The inner bundle is followed by another message, so unpacking has to stop the inner
			// bundle at its own encoded length for "/b" to come out as the second element.
			var unpacked = OSCPacket.Unpack(outer.BinaryData);

			Assert.Equal(2, unpacked.Values.Count);
			Assert.Single(((OSCPacket)unpacked.Values[0]).Values);
			Assert.Equal("/b", ((OSCMessage)unpacked.Values[1]).Address);
		}

		[Fact]
		public void BlobIsPaddedToFourBytesSoTheNextValueReadsBack()
		{
			var message = new OSCMessage("/a", new byte[] { 1, 2, 3 }, 7);

			var unpacked = (OSCMessage)OSCPacket.Unpack(message.BinaryData);

			// Under OSC rules "/a" pads to 4 bytes, the tag string ",bi" to 4, the 3-byte blob
			// takes a 4-byte size plus 3 bytes padded to 4, and the int takes 4: 4 + 4 + 8 + 4 =
			// 20.
			Assert.Equal(20, message.BinaryData.Length);
			Assert.Equal(new byte[] { 1, 2, 3 }, unpacked.As<byte[]>(0));
			Assert.Equal(7, unpacked.As<int>(1));
		}

		/// <summary>
		/// Parameterless target for the reflection fact below.
		/// </summary>
		public static void NoArguments()
		{
		}

		[Fact]
		public void ActionTypeOfAMethodWithoutParametersIsPlainAction()
		{
			Assert.Equal(typeof(Action), typeof(CoreFaultTests).GetMethod(nameof(NoArguments)).GetActionDelegateType());
			// The two-argument overload takes the return type first and then the parameter types;
			// void with one int must give Action<int>.
			Assert.Equal(typeof(Action<int>), ReflectionExtensionMethods.GetActionDelegateType(typeof(void), typeof(int)));
		}

		[Fact]
		public void SplittingATreeKeepsAPointOnAChildBorderOnce()
		{
			// Three points go into a node built with 2, so the third is expected to make it split;
			// (1, 1) lies on the corner shared by all four children.
			var quad = new QuadTreeNode(new RectangleF(0, 0, 2, 2), 2);
			quad.AddPoint(new Vector2(0.5f, 0.5f));
			quad.AddPoint(new Vector2(1, 1));
			quad.AddPoint(new Vector2(1.5f, 1.5f));
			var quadPoints = new List<Vector2>();
			quad.Traverse(r => true, quadPoints.Add);

			var oct = new OctTreeNode(new BoundingBox(Vector3.Zero, new Vector3(2)), 2);
			oct.AddPoint(new Vector3(0.5f));
			oct.AddPoint(new Vector3(1));
			oct.AddPoint(new Vector3(1.5f));
			var octPoints = new List<Vector3>();
			oct.Traverse(b => true, octPoints.Add);

			// Each point must be visited exactly once, including the one on the child borders.
			Assert.Equal(3, quadPoints.Count);
			Assert.Equal(3, octPoints.Count);
		}

		[Fact]
		public void CameraSetToATargetHasItStraightAhead()
		{
			var camera = new Camera { Position = new Vector3(1, 2, -5) };
			camera.SetInterest(new Vector3(4, -1, 3), Vector3.UnitY);

			// The target is (3, -3, 8) away from the camera, so in view space it should land at
			// (0, 0, √82 ≈ 9.055) on the positive Z axis.
			var seen = Vector3.TransformCoordinate(new Vector3(4, -1, 3), camera.ViewMatrix);

			Assert.True(Vector3.NearEqual(new Vector3(0, 0, seen.Length()), seen, new Vector3(1e-4f)), seen.ToString());
		}

		/// <summary>
		/// Resolves every system name to a root-patch node built by itself, and records the type
		/// arguments it is handed so the fact below can inspect them.
		/// </summary>
		private sealed class AddLister : IGlobalNodeLister, INodeBuilder, IRootPatchFactory
		{
			public FlareApplicationContext Context;
			public Type[] TypeArguments;

			public bool TryFindBySystemName(string systemName, out INodeMetadata metadata)
			{
				metadata = new NodeMetadata(new RootPatchNodeAttribute { SystemName = systemName, Name = systemName }, typeof(RootPatch), this);
				return true;
			}

			public object CreateNode(Guid id, NodeInstanceCreationArguments args)
			{
				TypeArguments = args.TypeArguments;
				var node = new RootFunctionOperatorNode(new MethodOperatorGenerator(Context, new FriendlyDefaultFactory(new IFriendlyDefaultProvider[0])));
				node.SetMethod(null, typeof(Arithmetic).GetMethod("Add"));
				return node;
			}

			public RootPatch Create()
			{
				return new RootPatch();
			}
		}

		[Fact]
		public void MergedAssemblyResolvesAGenericClosedTypeWhole()
		{
			var context = new FlareApplicationContext(new NullLogger());
			var lister = new AddLister { Context = context };
			var project = new Project(new GlobalControlLayout(), context, new MainGraphFactory(context, lister, lister), new TimelineManagerBase(context), new ClipManagerBase());
			var dto = new NodeDTO { Name = "add", SystemName = "add",
				ClosedTypes = new[] { "SeldaVik.Core.Maths.Animation.GenericAnimationCurve`1[[System.Int32, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089]], SeldaVik.Core" } };

			// The closed type names a generic animation curve over Int32; the fact expects the
			// loader to hand over that whole closed type as one type argument.
			dto.LoadNode(project.MainGraph.RootPatch, project, lister, new MemoryFileSystem(), false, "SeldaVik.App");

			Assert.Equal(typeof(GenericAnimationCurve<int>), Assert.Single(lister.TypeArguments));
		}
	}
}
