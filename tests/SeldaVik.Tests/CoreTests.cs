/*
 * Checks the core services end to end through their public APIs: package writing and reading with
 * LZ and Snappy items, the LZF codec, app settings read through a separate AppDomain, spread
 * indexing and binning, triangle and Bezier maths, content loading with reload on file change, key
 * mapping, and the loading of a patch and its timeline from JSON. The patch facts share one loader
 * helper that builds a project from a local lister, so their node names, pin values and links are
 * decided by the JSON and that lister together. Content facts use an in-memory file system, and
 * only the settings fact touches the real disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Core.Application;
using SeldaVik.Core.Logging;
using SeldaVik.Core.Maths;
using SeldaVik.Core.Model.Graph;
using SeldaVik.Core.Serialization.Graph;
using SeldaVik.Core.Serialization.Timeliner;
using SeldaVik.Graph.Interface;
using SeldaVik.Graph.Model;
using SeldaVik.Graph.Model.Root;
using SeldaVik.Library.Maths;
using SeldaVik.Runtime;
using SeldaVik.Runtime.ControlLayout;
using SeldaVik.Runtime.Graph;
using SeldaVik.Runtime.Timeliner;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Configuration;
using SeldaVik.Core.IO.Compression;
using SeldaVik.Core.Input;
using SeldaVik.Core.IO.Package;
using SeldaVik.Core.Library;
using Xunit;
using Zio;
using Zio.FileSystems;
using Keys = System.Windows.Forms.Keys;
using Vector2 = SharpDX.Vector2;
using Vector3 = SharpDX.Vector3;
using BoundingBox = SharpDX.BoundingBox;

namespace SeldaVik.Tests
{
	public class CorePackageTests
	{
		/// <summary>
		/// Fresh type ids per run; the facts only need them to differ from each other.
		/// </summary>
		private static readonly Guid TextType = Guid.NewGuid();
		private static readonly Guid MeshType = Guid.NewGuid();

		/// <summary>
		/// Wraps data with a new id and an uncompressed length equal to the data length.
		/// </summary>
		private static PackageItem Item(Guid typeId, PackageCompressionMode mode, byte[] data)
		{
			return new PackageItem
			{
				Info = new PackageItemInfo { Id = Guid.NewGuid(), TypeId = typeId, CompressionMode = mode, UncompressedLength = data.Length },
				Data = data
			};
		}

		private static byte[] Repetitive(int length)
		{
			// Bytes cycle through 0..6 and shift up by one every 500 positions, e.g. i = 1003
			// gives 1003 % 7 + 2 = 4, which keeps the data compressible.
			return Enumerable.Range(0, length).Select(i => (byte)(i % 7 + (i / 500))).ToArray();
		}

		[Fact]
		public void PackedItemsReadBackByType()
		{
			var text = Item(TextType, PackageCompressionMode.None, Encoding.Default.GetBytes("a patch in text"));
			var lz = Item(MeshType, PackageCompressionMode.LZ, Repetitive(5000));
			var snappy = Item(MeshType, PackageCompressionMode.Snappy, Repetitive(3000));

			using (var reader = PackageReader.FromByteArray(PackageWriter.PackItems(text, lz, snappy)))
			{
				// Ids of one type are expected back in the order the items were packed: lz before
				// snappy.
				Assert.Equal(new[] { lz.Info.Id, snappy.Info.Id }, reader.GetPackageOfType(MeshType));
				Assert.Equal(new[] { text.Info.Id }, reader.GetPackageOfType(TextType));
				Assert.Equal("a patch in text", reader.ReadString(text.Info.Id));
				Assert.Equal(lz.Data, reader.Read(lz.Info.Id));
				Assert.Equal(snappy.Data, reader.Read(snappy.Info.Id));
				Assert.False(reader.Contains(Guid.NewGuid()));
				// An unknown id is reported as absent by Contains, while Read on it throws instead
				// of returning empty data.
				Assert.Throws<InvalidOperationException>(() => reader.Read(Guid.NewGuid()));
			}
		}

		[Fact]
		public void SmallItemIsStoredUncompressed()
		{
			// Only 6 bytes are requested as LZ; the fact expects the writer to store them as None
			// and still return the same bytes.
			var small = Item(TextType, PackageCompressionMode.LZ, new byte[] { 1, 2, 3, 1, 2, 3 });

			using (var reader = PackageReader.FromByteArray(PackageWriter.PackItems(small)))
			{
				Assert.Equal(PackageCompressionMode.None, reader.Items[0].CompressionMode);
				Assert.Equal(small.Data, reader.Read(small.Info.Id));
			}
		}

		[Fact]
		public void BytesThatAreNoPackageAreRefused()
		{
			// Sixty-four zero bytes carry no valid header, so construction itself must throw.
			Assert.Throws<InvalidOperationException>(() => PackageReader.FromByteArray(new byte[64]));
		}

		[Theory]
		[InlineData(1)]
		[InlineData(40)]
		[InlineData(70000)]
		public void LzfRoundTripsLiteralsAndLongMatches(int length)
		{
			// Seeding with the length makes every case reproducible.
			var random = new Random(length);
			// In each 1000-byte block the first 500 bytes are random and the next 500 repeat 0, 1,
			// 2; lengths 1 and 40 are therefore all literals, while 70000 also has long matches.
			var data = Enumerable.Range(0, length).Select(i => i % 1000 < 500 ? (byte)random.Next(256) : (byte)(i % 3)).ToArray();
			var lzf = new LZF();
			// Twice the input plus 16 leaves room even when random data does not shrink.
			var compressed = new byte[length * 2 + 16];
			var compressedLength = lzf.Compress(data, data.Length, compressed, compressed.Length);
			var decompressed = new byte[length];

			Assert.Equal(length, lzf.Decompress(compressed, compressedLength, decompressed, decompressed.Length));
			Assert.Equal(data, decompressed);
		}

		[Fact]
		public void LzfReportsTooSmallOutputWithZero()
		{
			var lzf = new LZF();
			var data = Repetitive(1000);
			var compressed = new byte[2000];
			var compressedLength = lzf.Compress(data, data.Length, compressed, compressed.Length);

			// An 8-byte output cannot hold the 1000-byte input compressed, and the codec must
			// signal that with 0 rather than a partial length.
			Assert.Equal(0, lzf.Compress(data, data.Length, new byte[8], 8));
			// One byte short of the original 1000 is enough to make decompression report 0.
			Assert.Equal(0, lzf.Decompress(compressed, compressedLength, new byte[999], 999));
		}
	}

	public class CoreSettingsTests
	{
		[Fact]
		public void SettingsComeFromTheApplicationConfiguration()
		{
			// A unique temp name keeps parallel runs from sharing a config file.
			var configPath = Path.Combine(Path.GetTempPath(), "seldavik-settings-" + Guid.NewGuid() + ".config");
			File.WriteAllText(configPath,
				"<?xml version=\"1.0\"?><configuration><appSettings><add key=\"Fullscreen\" value=\"true\"/></appSettings></configuration>");
			// App settings are read from the AppDomain's configuration file, so a new domain
			// pointed at the temp file is the only way to feed it values here.
			var setup = new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = configPath };
			var domain = AppDomain.CreateDomain("settings", null, setup);
			try
			{
				// ReadSettings runs inside the new domain and passes its results back through
				// SetData, read here with GetData.
				domain.DoCallBack(ReadSettings);

				Assert.Equal("true", domain.GetData("Fullscreen"));
				// A key absent from appSettings is expected to read as an empty string, not null.
				Assert.Equal("", domain.GetData("Missing"));
			}
			finally
			{
				// The domain is unloaded before the file is deleted, so the file is deleted after
				// the domain that reads it is gone.
				AppDomain.Unload(domain);
				File.Delete(configPath);
			}
		}

		/// <summary>
		/// Static so the cross-domain delegate carries no test instance.
		/// </summary>
		private static void ReadSettings()
		{
			AppDomain.CurrentDomain.SetData("Fullscreen", SettingsReader.Read("Fullscreen"));
			AppDomain.CurrentDomain.SetData("Missing", SettingsReader.Read("Missing"));
		}
	}

	public class CoreSpreadTests
	{
		[Theory]
		[InlineData(0, 4, 0)]
		[InlineData(9, 4, 1)]
		[InlineData(-1, 4, 3)]
		[InlineData(-4, 4, 0)]
		[InlineData(-5, 4, 3)]
		[InlineData(3, 0, 0)]
		public void IndexWrapsAroundTheSlices(int index, int count, int expected)
		{
			Assert.Equal(expected, Utilities.InfiniteModIndexer(index, count));
		}

		[Fact]
		public void ShrunkSpreadShowsOnlyItsLiveSlices()
		{
			var spread = new Spread<int>(new[] { 1, 2, 3, 4 });
			// Shrinking keeps the first two values and drops the rest from view.
			spread.SliceCount = 2;

			Assert.Equal(new[] { 1, 2 }, spread.ToArray());
			// Index 2 wraps over the two live slices to index 0, which holds 1.
			Assert.Equal(1, spread[2]);
			Assert.True(spread.ComparePerElement(new Spread<int>(new[] { 1, 2 })));
			Assert.False(spread.ComparePerElement(new Spread<int>(new[] { 1, 3 })));
		}

		[Fact]
		public void FlattenJoinsSpreadsAndRecordsTheirBins()
		{
			var parts = new[] { new Spread<int>(new[] { 1, 2 }), new Spread<int>(), new Spread<int>(new[] { 3, 4, 5 }) };
			var joined = new Spread<int>();
			var bins = new Spread<int>();

			parts.Flatten(joined, bins);

			Assert.Equal(new[] { 1, 2, 3, 4, 5 }, joined.ToArray());
			// Bins hold each part's slice count in order, with 0 for the empty part.
			Assert.Equal(new[] { 2, 0, 3 }, bins.ToArray());
		}

		[Theory]
		[InlineData(10, 3, 3)]
		[InlineData(10, -3, 4)]
		[InlineData(9, -3, 3)]
		[InlineData(0, -3, 0)]
		public void NegativeBinSizeCountsBins(int sliceCount, int binSize, int expected)
		{
			Assert.Equal(expected, SpreadUtilities.NormalizeBinSize(sliceCount, binSize));
		}
	}

	public class CoreMathsTests
	{
		[Theory]
		[InlineData(0.5f, 0.5f, 0.5f, true)]
		[InlineData(1.9f, 0.5f, 0.5f, true)]
		[InlineData(3f, 0.5f, 0.5f, false)]
		[InlineData(0.5f, 0.5f, 1.5f, false)]
		public void TriangleMeetsBoxOnlyWhenTheyOverlap(float x, float y, float z, bool expected)
		{
			var box = new BoundingBox(new Vector3(0, 0, 0), new Vector3(2, 2, 1));
			var triangle = new Triangle3 { p1 = new Vector3(x, y, z), p2 = new Vector3(x + 1, y, z), p3 = new Vector3(x, y + 1, z) };

			Assert.Equal(expected, triangle.Intersects(ref box));
		}

		[Fact]
		public void BezierSplitHalvesMeetOnTheCurve()
		{
			var curve = new CubicBezierSegment2 { From = new Vector2(0, 0), Control1 = new Vector2(0, 2), Control2 = new Vector2(4, 2), To = new Vector2(4, 0) };
			CubicBezierSegment2 first, second;

			curve.Split(0.25f, out first, out second);

			Assert.Equal(curve.Evaluate(0.25f), first.To);
			Assert.Equal(curve.Evaluate(0.25f), second.From);
			// The second half covers 0.25..1, so its midpoint 0.5 maps to 0.25 + 0.5 × 0.75 =
			// 0.625 on the whole curve.
			Assert.True(Vector2.Distance(curve.Evaluate(0.625f), second.Evaluate(0.5f)) < 1e-5f);
		}
	}

	public class CoreContentTests
	{
		/// <summary>
		/// Records whether the loader has disposed it.
		/// </summary>
		internal sealed class TextAsset : IDisposable
		{
			public string Text;
			public bool Disposed;

			public void Dispose()
			{
				Disposed = true;
			}
		}

		/// <summary>
		/// Accepts every item and decodes the region's bytes as UTF-8.
		/// </summary>
		internal sealed class TextLoader : IContentItemLoader
		{
			public bool CanLoad(ContentItem contentItem)
			{
				return true;
			}

			public object Load(ContentLoader contentLoader, ContentItem contentItem, ref ByteArrayRegion data)
			{
				return new TextAsset { Text = Encoding.UTF8.GetString(data.Data, data.Offset, data.Length) };
			}
		}

		[Fact]
		public void LibraryItemLoadsOnceSharedAndReloadsWhenItsFileChanges()
		{
			var fileSystem = new MemoryFileSystem();
			var library = new ContentLibrary();
			library.ChangeFileSystem(fileSystem);
			var item = new ContentItem(null, "/readme.txt", Guid.NewGuid(), Guid.NewGuid(), new ContentItemOptions { CompressionMode = SeldaVik.Core.Library.CompressionMode.LZ });
			library.AddItem(item);
			ContentPackageWriter.Write(fileSystem, item.GetConvertedPath(), Tuple.Create(item, Encoding.UTF8.GetBytes("first text of the item")));
			var loader = new ContentLoader(library, new IContentItemLoader[] { new TextLoader() });
			Guid invalidated = Guid.Empty;
			loader.ItemInvalidated += (s, e) => invalidated = e.UniqueId;

			// Loading twice must return one shared instance while the file is unchanged.
			var first = loader.Load<TextAsset>(item.UniqueId);
			Assert.Same(first, loader.Load<TextAsset>(item.UniqueId));
			Assert.Equal("first text of the item", first.Text);

			// Moving the write time a minute forward is what marks the converted file as changed.
			fileSystem.SetLastWriteTime(item.GetConvertedPath(), fileSystem.GetLastWriteTime(item.GetConvertedPath()).AddMinutes(1));
			var reloaded = loader.Load<TextAsset>(item.UniqueId);

			// The reload must build a new asset, dispose the old one and raise ItemInvalidated
			// with the item's id.
			Assert.NotSame(first, reloaded);
			Assert.True(first.Disposed);
			Assert.Equal(item.UniqueId, invalidated);
			// Releasing the last reference disposes the current asset and unloads the item.
			loader.ReleaseId(item.UniqueId);
			Assert.True(reloaded.Disposed);
			Assert.False(loader.IsLoaded(item));
			// An unknown id makes TryLoad return false rather than throw.
			Assert.False(loader.TryLoad(Guid.NewGuid(), out TextAsset none));
		}
	}

	public class CoreInputTests
	{
		[Theory]
		[InlineData(Keys.A, InputKey.A)]
		[InlineData(Keys.Return, InputKey.Return)]
		[InlineData(Keys.Left, InputKey.Left)]
		[InlineData(Keys.Delete, InputKey.Delete)]
		public void WindowsKeysMapToInputKeysAndBack(Keys key, InputKey inputKey)
		{
			Assert.Equal(inputKey, key.AsInputKey());
			Assert.Equal(key, inputKey.AsWindowsKey());
		}

		[Fact]
		public void ShortcutSplitsIntoCommandKeyAndModifiers()
		{
			var keys = Keys.Control | Keys.Shift | Keys.Z;

			Assert.Equal(InputKey.Z, keys.CommandKey());
			// The command key comes from the key bits and the modifiers from the Control and Shift
			// flags.
			Assert.Equal(ModifierKeys.Control | ModifierKeys.Shift, keys.GetModifierKeys());
			Assert.True(KeyStateEventArgs.Match(new KeyStateEventArgs(InputKey.Z, ModifierKeys.Control), new KeyStateEventArgs(InputKey.Z, ModifierKeys.Control)));
			// Matching needs equal modifiers; an extra Shift is enough to fail.
			Assert.False(KeyStateEventArgs.Match(new KeyStateEventArgs(InputKey.Z, ModifierKeys.Control), new KeyStateEventArgs(InputKey.Z, ModifierKeys.Control | ModifierKeys.Shift)));
		}
	}

	public class CorePatchTests
	{
		/// <summary>
		/// Resolves only "add" and "mul", marking "add" as always run; any other name gets no
		/// metadata, which leaves that node unresolved.
		/// </summary>
		private sealed class Lister : IGlobalNodeLister, INodeBuilder, IRootPatchFactory
		{
			private readonly FlareApplicationContext context;

			public Lister(FlareApplicationContext context)
			{
				this.context = context;
			}

			public bool TryFindBySystemName(string systemName, out INodeMetadata metadata)
			{
				metadata = systemName == "add" || systemName == "mul"
					? new NodeMetadata(new RootPatchNodeAttribute { SystemName = systemName, Name = systemName, AlwaysRun = systemName == "add" }, typeof(RootPatch), this)
					: null;
				return metadata != null;
			}

			public object CreateNode(Guid id, NodeInstanceCreationArguments args)
			{
				var node = new RootFunctionOperatorNode(new MethodOperatorGenerator(context, new FriendlyDefaultFactory(new IFriendlyDefaultProvider[0])));
				// The node's method depends on the system name: "add" uses Arithmetic.Add and
				// anything else Multiply.
				node.SetMethod(null, typeof(Arithmetic).GetMethod(args.Metadata.SystemName == "add" ? "Add" : "Multiply"));
				return node;
			}

			public RootPatch Create()
			{
				return new RootPatch();
			}
		}

		/// <summary>
		/// Collects notifications so the fact can count them.
		/// </summary>
		private sealed class Notifications : ISystemNotification
		{
			public readonly List<INotification> Added = new List<INotification>();

			public void AddNotification(object source, INotification notification)
			{
				Added.Add(notification);
			}

			public void RemoveNotification(object source, INotification notification)
			{
				Added.Remove(notification);
			}
		}

		/// <summary>
		/// mul takes 3 and 4 and feeds add's Input 1, while add's Input 2 is 1, so add outputs 3 ×
		/// 4 + 1 = 13; "gone" cannot be resolved, and so its link into add cannot be made either.
		/// </summary>
		private const string PatchJson = @"{
			""Version"": ""1.2.0"",
			""Nodes"": [
				{ ""Id"": ""11111111-1111-1111-1111-111111111111"", ""Name"": ""mul"", ""SystemName"": ""mul"", ""Title"": ""times"", ""X"": 10, ""Y"": 20, ""ClosedTypes"": [],
				  ""Params"": [], ""Pins"": [ { ""Name"": ""Input 1"", ""Value"": ""3"" }, { ""Name"": ""Input 2"", ""Value"": ""4"" } ] },
				{ ""Id"": ""22222222-2222-2222-2222-222222222222"", ""Name"": ""add"", ""SystemName"": ""add"", ""ClosedTypes"": [],
				  ""Params"": [], ""Pins"": [ { ""Name"": ""Input 2"", ""Value"": ""1"" } ] },
				{ ""Id"": ""33333333-3333-3333-3333-333333333333"", ""Name"": ""gone"", ""SystemName"": ""gone"", ""Title"": ""lost"", ""ClosedTypes"": [], ""Params"": [] }
			],
			""Patches"": [],
			""Groups"": [],
			""Links"": [
				{ ""NodeId1"": ""11111111-1111-1111-1111-111111111111"", ""PinId1"": ""Output"", ""NodeId2"": ""22222222-2222-2222-2222-222222222222"", ""PinId2"": ""Input 1"" },
				{ ""NodeId1"": ""33333333-3333-3333-3333-333333333333"", ""PinId1"": ""Output"", ""NodeId2"": ""22222222-2222-2222-2222-222222222222"", ""PinId2"": ""Input 3"" }
			]
		}";

		/// <summary>
		/// Builds a fresh project around the lister and loads the patch JSON into its root patch;
		/// versionRenamer may be null.
		/// </summary>
		private static Project LoadedProject(IVersionRenamer versionRenamer, Notifications notifications)
		{
			var context = new FlareApplicationContext(new NullLogger());
			var lister = new Lister(context);
			var project = new Project(new GlobalControlLayout(), context, new MainGraphFactory(context, lister, lister), new TimelineManagerBase(context), new ClipManagerBase());
			PatchDTO.LoadFromString(PatchJson).LoadPatch(project.MainGraph.RootPatch, project, lister, versionRenamer, new NullLogger(), notifications, new MemoryFileSystem(), null);
			return project;
		}

		[Fact]
		public void PatchFromJsonBuildsNodesPinValuesAndLinksAndKeepsWhatItCannotResolve()
		{
			var notifications = new Notifications();
			var patch = LoadedProject(new NullVersionRenamer(), notifications).MainGraph.RootPatch;
			patch.Evaluate();

			// Only the two resolved nodes are listed, in JSON order, and the title from the JSON
			// is kept.
			Assert.Equal(new[] { "mul", "add" }, patch.Nodes.Select(n => n.Metadata.SystemName));
			Assert.Equal("times", patch.Nodes[0].Title);
			Assert.Single(patch.Links);
			Assert.Equal(13f, ((IDataSource<float>)patch.Nodes[1].FindPin("Output").RawInstance).Value);
			// The unresolved node is kept with its title, together with its one link, and exactly
			// one notification is raised.
			Assert.Equal("lost", Assert.Single(patch.InvalidNodes).Title);
			Assert.Single(patch.InvalidLinks);
			Assert.Single(notifications.Added);
		}

		[Fact]
		public void PatchLoadsItsLinksWithoutAVersionRenamer()
		{
			var patch = LoadedProject(null, new Notifications()).MainGraph.RootPatch;
			patch.Evaluate();

			Assert.Single(patch.Links);
			Assert.Equal(13f, ((IDataSource<float>)patch.Nodes[1].FindPin("Output").RawInstance).Value);
		}

		[Fact]
		public void BulkUpdateKeepsTheRequestedPinsBesideEventPins()
		{
			// Nodes[0] is the mul node from the JSON.
			var node = (Node)LoadedProject(new NullVersionRenamer(), new Notifications()).MainGraph.RootPatch.Nodes[0];
			var pins = new RootPatchPinFactory();
			pins.SetNode(node);
			var sink = pins.CreateDataSink<float>(new PropertyMetadata("Value"));
			var source = pins.CreateDataSource<float>(new PropertyMetadata("Value"));
			pins.CreateEventSink<int>("Bang");

			pins.BeginBulkUpdate();
			// Inside a bulk update, asking again for a pin with the same name and kind must return
			// the existing instance.
			Assert.Same(sink, pins.CreateDataSink<float>(new PropertyMetadata("Value")));
			Assert.Same(source, pins.CreateDataSource<float>(new PropertyMetadata("Value")));
			var collector = pins.CreateSinkCollector<float>(new PropertyMetadata("Values"));
			pins.EndBulkUpdate();

			// Pins created during the update, and those requested again, must still be found on
			// the node afterwards.
			Assert.NotNull(node.FindPinByRawInstance(collector));
			Assert.NotNull(node.FindPinByRawInstance(sink));
		}

		/// <summary>
		/// The bezier track rises from 2 at time 0 to 6 at time 2 on mul's Input 1; the step track
		/// names a node absent from the patch, and the ruler sits at 1.5.
		/// </summary>
		private const string TimelineJson = @"{
			""TrackList"": {
				""BezierTracks"": [ {
					""CommonData"": { ""PatchId"": ""ROOT"", ""NodeId"": ""11111111-1111-1111-1111-111111111111"", ""ParameterName"": ""Input 1"", ""ShowDetails"": true, ""DetailsHeight"": 0 },
					""Keyframes"": [
						{ ""CommonData"": { ""Time"": 0 }, ""Value"": 2, ""LeftTime"": -1, ""LeftHandle"": 2, ""RightTime"": 1, ""RightHandle"": 2 },
						{ ""CommonData"": { ""Time"": 2 }, ""Value"": 6, ""LeftTime"": 1, ""LeftHandle"": 6, ""RightTime"": 3, ""RightHandle"": 6 } ] } ],
				""StepTracks"": [ {
					""CommonData"": { ""PatchId"": ""ROOT"", ""NodeId"": ""44444444-4444-4444-4444-444444444444"", ""ParameterName"": ""Text"" },
					""TypeName"": ""string"", ""Keyframes"": [] } ],
				""CompositeTracks"": []
			},
			""Rulers"": [ 1.5 ]
		}";

		[Fact]
		public void TimelineFromJsonBindsTracksToTheLoadedPatch()
		{
			var project = LoadedProject(new NullVersionRenamer(), new Notifications());

			// "ROOT" stands in the JSON for the patch id, which only exists once the project is
			// loaded.
			TimelineLoader.Load(TimelineJson.Replace("ROOT", project.MainGraph.RootPatch.Id.ToString()), project.Timeline, project, new NullLogger(), true, new NullVersionRenamer());

			// Only the track bound to an existing node is expected to be created.
			var track = Assert.Single(project.Timeline.Timeline.AllTracks);
			Assert.Equal(2, track.RawKeyFrames.Count);
			// The stored height of 0 is expected to come back as 10.
			Assert.Equal(10, track.Details.DetailsHeight);
			// At time 2 the evaluator must return the last keyframe's value, 6.
			Assert.Equal(6f, project.Timeline.GetEvaluator<float>(track).GetValue(2f, PlayMode.Once));
			Assert.Single(project.Timeline.Timeline.Rulers);
		}
	}
}
