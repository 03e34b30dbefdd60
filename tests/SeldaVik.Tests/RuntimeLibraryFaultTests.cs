/*
 * Checks runtime library behaviour one case per test: math helpers, timeline tracks and their
 * evaluators, pin undo, type and string converters, grid cell lookup, and node creation through
 * the node lister and the patch loader. Most tests build their objects directly and assert on one
 * result. Where a constructor would need graphics resources, a test makes the object with
 * FormatterServices.GetUninitializedObject and sets by reflection only the private fields that are
 * read. Tests that create nodes build a small Autofac container for the NodeInstanceFactory and
 * initialize the RootPatch before asking it for nodes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using Autofac;
using SeldaVik.API;
using SeldaVik.App.Bootstrapper;
using SeldaVik.Core;
using SeldaVik.Core.Application;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Commands;
using SeldaVik.Core.Logging;
using SeldaVik.Core.Serialization.Graph;
using SeldaVik.Graph.Interface;
using SeldaVik.Graph.Model.Root;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Library.Maths;
using SeldaVik.Library.Strings;
using SeldaVik.Library.Timeline;
using SeldaVik.Nodes.Automaton.UI;
using SeldaVik.Player.Composition.Factories;
using SeldaVik.Runtime;
using SeldaVik.Runtime.ControlLayout;
using SeldaVik.Runtime.Converters;
using SeldaVik.Runtime.Graph;
using SeldaVik.Runtime.Serialization;
using SeldaVik.Runtime.Timeliner;
using SeldaVik.Runtime.Timeliner.Evaluators;
using SeldaVik.UIKit;
using SharpDX;
using Xunit;
using Zio;
using Zio.FileSystems;

namespace SeldaVik.Tests
{
	public class RuntimeLibraryFaultTests
	{
		/// <summary>
		/// Expected values are input raised to power: 2^3 = 8, 2^-3 = 1/8 = 0.125 and 4^-0.5 = 1/2,
		/// so a negative exponent has to give the reciprocal and not the positive power.
		/// </summary>
		[Theory]
		[InlineData(2f, 3f, 8f)]
		[InlineData(2f, -3f, 0.125f)]
		[InlineData(4f, -0.5f, 0.5f)]
		public void PowerKeepsTheSignOfTheExponent(float input, float power, float expected)
		{
			Assert.Equal(expected, Arithmetic.Pow(input, power), 5);
		}

		[Fact]
		public void SmoothedKeyKeepsItsHandlesOnTheirOwnSides()
		{
			var track = new FloatBezierTrack(() => Guid.Empty, () => Guid.Empty, "value", () => "value");
			track.AddKeyFrame(0f, 0f);
			var middle = track.AddKeyFrame(2f, 2f);
			track.AddKeyFrame(4f, 4f);

			// Smooth rewrites the key handles, and the middle key's left handle must then lie
			// before its time of 2 and its right handle after it.
			track.Smooth(0.5f);

			Assert.True(middle.LeftHandleAbsoluteTime < middle.Time && middle.Time < middle.RightHandleAbsoluteTime);
			var evaluator = new FloatBezierTrackEvaluator(track, null, null, null);
			// Halfway between the first two keys the value is asserted as 0.875 to four decimal
			// places, not the straight-line value of 1.
			Assert.Equal(0.875f, evaluator.GetValue(1f, PlayMode.Once), 4);
		}

		[Fact]
		public void UndoOfAPinResetBringsBackTheUserValue()
		{
			var pin = new DataSinkPin<float>();
			pin.SetDefault(1f);
			pin.SetUserValue(5f);

			// ResetUserData drops the value back to the default of 1 and returns a delegate that
			// restores the user value of 5.
			var undo = pin.ResetUserData();
			Assert.Equal(1f, pin.Value);
			undo();
			Assert.Equal(5f, pin.Value);
		}

		/// <summary>
		/// Keys hold 10 from time 0, 20 from time 1 and 30 from time 2. At 0.5 the earlier key
		/// still holds, and at exactly 1 or 2 the key at that time already gives its own value.
		/// </summary>
		[Theory]
		[InlineData(0.5f, 10)]
		[InlineData(1f, 20)]
		[InlineData(1.5f, 20)]
		[InlineData(2f, 30)]
		public void StepTrackTakesAKeysValueFromTheKeysOwnTime(float time, int expected)
		{
			var track = new StepTrack<int>(() => Guid.Empty, () => Guid.Empty, "value", () => "value");
			track.AddKeyFrame(0f, 10);
			track.AddKeyFrame(1f, 20);
			track.AddKeyFrame(2f, 30);

			Assert.Equal(expected, new IntTrackEvaluator(track, null, null, null).GetValue(time, PlayMode.Once));
		}

		[Fact]
		public void CenterAppliesTheTransformAroundTheCenter()
		{
			// Scaling by 2 around (1,0,0) leaves the center where it is and moves (2,0,0), one
			// unit from the center, to 1 + 2·1 = 3.
			var m = Transforms.Center(Matrix.Scaling(2f), new Vector3(1f, 0f, 0f));

			Assert.Equal(new Vector3(1f, 0f, 0f), Vector3.TransformCoordinate(new Vector3(1f, 0f, 0f), m));
			Assert.Equal(new Vector3(3f, 0f, 0f), Vector3.TransformCoordinate(new Vector3(2f, 0f, 0f), m));
		}

		[Fact]
		public void OctTreeConnectsPointsAwayFromTheZeroPlane()
		{
			// Both points lie at z = 5 and are 0.01 apart, so neither one is on the z = 0 plane.
			var points = new[] { new Vector3(0f, 0f, 5f), new Vector3(0.01f, 0f, 5f) };

			var links = SeldaVik.Library.Maths.Spatial.NTrees.ConnectOctTree3(SeldaVik.Library.Maths.Spatial.NTrees.FromPoints3(points, 1), points);

			// Only the link from the first point to the second is required, and other links may
			// also be present.
			Assert.Contains(links, l => l.From == points[0] && l.To == points[1]);
		}

		/// <summary>
		/// Stub whose Behaviour is always Bang and whose SetBehaviour ignores its argument, so Bang
		/// can only come from this object.
		/// </summary>
		private sealed class BangBehaviour : IBoolBehaviour
		{
			public BoolBehaviour Behaviour => BoolBehaviour.Bang;

			public void SetBehaviour(BoolBehaviour behaviour) { }
		}

		[Fact]
		public void BoolBehaviourIsReadFromAnObjectImplementingItsInterface()
		{
			// The stub is attached as an optional attribute, and GetBoolBehaviour has to find it
			// through the IBoolBehaviour interface.
			var metadata = new PropertyMetadata("value").WithOptionalAttribute(new BangBehaviour());

			Assert.Equal(BoolBehaviour.Bang, metadata.GetBoolBehaviour());
		}

		[Fact]
		public void TextWithCrLfLineEndsSplitsIntoItsLines()
		{
			// The trailing line end yields an empty last item, and no item may keep a carriage
			// return.
			Assert.Equal(new[] { "a", "b", "" }, StringArraysFunctions.SplitLines("a\r\nb\r\n"));
		}

		/// <summary>
		/// Toggle buttons measure their captions through DirectWrite, so the grid is filled with bare
		/// cells here; only the lookup from row and column to cell is under test.
		/// </summary>
		[Fact]
		public void ToggleGroupCellsAreFoundByRowAndColumnWhenTheGridIsNotSquare()
		{
			// Uninitialized objects skip their constructors, so neither the group nor its cells
			// are set up beyond the fields assigned below.
			var group = (ToggleGroup)FormatterServices.GetUninitializedObject(typeof(ToggleGroup));
			var cells = Enumerable.Range(0, 8).Select(i => (ToggleButton)FormatterServices.GetUninitializedObject(typeof(ToggleButton))).ToList();
			// The private fields are declared on the generic base class, so they are looked up on
			// AbstractGridControl<ToggleButton> and not on ToggleGroup.
			var grid = typeof(AbstractGridControl<ToggleButton>);
			grid.GetField("children", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(group, cells);
			grid.GetField("rowCount", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(group, 2);
			grid.GetField("columnCount", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(group, 4);

			// With 2 rows and 4 columns the cells are stored row by row: (1, 3) is 1·4 + 3 = 7 and
			// (1, 0) is 4. Using the row count as the stride would give 5 and 2 instead.
			Assert.Same(cells[7], group.ElementAt(1, 3));
			Assert.Same(cells[4], group.ElementAt(1, 0));
		}

		[Fact]
		public void ClipNodesFindTheEvaluatorOfALinearTimelineTrack()
		{
			var clips = new ClipManagerBase();
			var linear = new TimelineManagerBase(new FlareApplicationContext(new NullLogger()));
			var group = linear.Timeline.AddGroup(() => Guid.Empty, () => "group");
			var track = linear.AddTrack<float>(group, Guid.NewGuid, () => "track");

			var evaluator = new ClipNodes(clips, linear).GetTrackEvaluator<float>(track);

			// Assert.Same demands the exact evaluator object that the linear manager holds, and
			// the track exists only in the linear manager.
			Assert.Same(linear.GetEvaluator<float>(track), evaluator);
		}

		[Fact]
		public void TrackAddedWithoutANodeTakesItsGroupIdFromTheGroup()
		{
			var id = Guid.NewGuid();
			var group = new ClipManagerBase().Timeline.AddGroup(() => id, () => "group");

			// With no node given, the group's id provider supplies the GroupId and the TrackId
			// stays Guid.Empty.
			var track = TrackFactory.AddTrack(null, () => "track", group, NodeProperty.Unknown(typeof(float))).Track;

			Assert.Equal(id, track.GroupId);
			Assert.Equal(Guid.Empty, track.TrackId);
		}

		[Fact]
		public void ClipGroupWithNoTrackOfTheTypeGivesNoSlicesAndIsNotValid()
		{
			var clips = new ClipManagerBase();
			var id = Guid.NewGuid();
			var group = clips.Timeline.AddGroup(() => id, () => "group");
			// The group holds only an int track, while SampleClipGroup below asks for floats.
			clips.AddTrack<int>(group, Guid.NewGuid, () => "track");
			var time = new Spread<TimeSpan>();
			time.SetScalar(TimeSpan.FromSeconds(1));
			var output = new Spread<float>();

			new ClipNodes(clips, new TimelineManagerBase(new FlareApplicationContext(new NullLogger()))).SampleClipGroup(id, time, PlayMode.Once, ref output, out var valid);

			// When no float track is found, valid stays false and the output has zero slices.
			Assert.False(valid);
			Assert.Equal(0, output.SliceCount);
		}

		[Fact]
		public void ReadOnlyListConvertsToASpreadOfItsItemType()
		{
			var registry = new TypeConverterRegistry(new ITypeConverterFactory[] { new ReadonlyListToSpreadConverterFactory() }, new NullLogger());

			Assert.True(registry.CanConvert(typeof(IReadOnlyList<float>), typeof(Spread<float>)));
			// Only a matching item type converts, so the int list is refused.
			Assert.False(registry.CanConvert(typeof(IReadOnlyList<int>), typeof(Spread<float>)));
			// The float array serves as the IReadOnlyList, and the spread has to keep both items
			// in order.
			var spread = (Spread<float>)registry.GetConverter(typeof(IReadOnlyList<float>), typeof(Spread<float>)).Convert(new[] { 1f, 2f });
			Assert.Equal(new[] { 1f, 2f }, spread.ToArray());
		}

		[Fact]
		public void FloatArrayParameterReadsBackWithAllItsValues()
		{
			var converter = new StringParameterConverter();

			// Serializing and then deserializing the array must return every element, including
			// the non-integer 2.5.
			Assert.Equal(new[] { 1f, 2.5f }, (float[])converter.Deserialize(typeof(float[]), converter.Serialize(new[] { 1f, 2.5f })));
		}

		[Fact]
		public void StatefulOperatorFromTheNodeListerGetsItsMethodAndPins()
		{
			var context = new FlareApplicationContext(new NullLogger());
			var scope = new ContainerBuilder();
			// The NodeInstanceFactory resolves the operator generator from this container, so it
			// is registered as an instance built with the same context.
			scope.RegisterInstance(new MethodOperatorGenerator(context, new FriendlyDefaultFactory(new IFriendlyDefaultProvider[0])));
			var lister = new AppNodeLister(new TypeRegistry(), new NodeInstanceFactory(scope.Build()), new NullLogger());
			var patch = new RootPatch();
			// Initialize gives the patch its application context before CreateNode is called.
			patch.Initialize(context);
			const string stopwatch = "flt.library.base.animation.stopwatch.operator.root";

			INodeMetadata metadata;
			Assert.True(lister.TryFindBySystemName(stopwatch, out metadata));
			var node = patch.CreateNode(CommandSource.FromFile, new NodeCreationArgs(stopwatch, 0, 0, Guid.NewGuid()), new NodeInstanceCreationArguments(metadata));
			((IRootNodeInstance)node.NodeInstance).Evaluate();

			// Pin names are compared in order after one Evaluate call.
			Assert.Equal(new[] { "Enabled", "Speed", "Reset", "Output" }, node.Pins.Select(p => p.Name));
		}

		[Fact]
		public void ToggleRecordsAnUndoStepForItsOwnChangeAndNoneForShowName()
		{
			// Sets a static text provider backed by a DirectWrite factory, and it stays set after
			// this test ends.
			InteractionContext.TextProvider = new TextProvider(new SharpDX.DirectWrite.Factory());
			var scope = new ContainerBuilder();
			scope.RegisterType<ToggleNode>();
			var lister = new AppNodeLister(new TypeRegistry(), new NodeInstanceFactory(scope.Build()), new NullLogger());
			var patch = new RootPatch();
			patch.Initialize(new FlareApplicationContext(new NullLogger()));
			INodeMetadata metadata;
			Assert.True(lister.TryFindBySystemName("flt.ui.toggle", out metadata));
			var node = patch.CreateNode(CommandSource.FromFile, new NodeCreationArgs("flt.ui.toggle", 0, 0, Guid.NewGuid()), new NodeInstanceCreationArguments(metadata));
			var toggle = (ToggleButton)((ToggleNode)node.NodeInstance).ContentElement;
			var undo = new UndoRedoStack();
			((ToggleNode)node.NodeInstance).AttachStack(undo);

			((INodeParameter<bool>)((SeldaVik.Core.Model.Graph.Node)node).NodeContainer.GetParameter("Show Name")).Value = true;

			// Changing Show Name must leave the undo stack empty.
			Assert.Equal(0, undo.UndoStackSize);
			toggle.Value = true;
			// Undoing the toggle's own change must set its value back to false.
			undo.Undo();
			Assert.False(toggle.Value);
		}

		/// <summary>
		/// The device is left unmade, so building the renderer from the bytecode fails after the node has taken
		/// it; the patch loader logs that failure and goes on.
		/// </summary>
		[Theory]
		[InlineData("flt.library.direct3d11.renderlayerslicewiseshader")]
		[InlineData("flt.library.direct3d11.textureshader")]
		[InlineData("flt.library.direct3d11.renderlayershader")]
		public void ShaderNodeIsGivenItsSavedBytecodeByThePatchLoader(string systemName)
		{
			var context = new FlareApplicationContext(new NullLogger());
			var scope = new ContainerBuilder();
			// An uninitialized device meets the shader nodes' need for a device without running
			// its constructor.
			scope.RegisterInstance((Direct3D11GraphicsDevice)FormatterServices.GetUninitializedObject(typeof(Direct3D11GraphicsDevice)));
			// RootPatch is registered so that the RootPatchFactory can resolve one from the same
			// container.
			scope.RegisterType<RootPatch>();
			var services = scope.Build();
			var lister = new AppNodeLister(new TypeRegistry(), new NodeInstanceFactory(services), new NullLogger());
			var project = new Project(new GlobalControlLayout(), context, new MainGraphFactory(context, lister, new RootPatchFactory(services)), new TimelineManagerBase(context), new ClipManagerBase());
			var id = Guid.NewGuid();
			var state = new MemoryFileSystem();
			state.CreateDirectory("/state");
			// The saved state file is named after the node id under /state, so the loader can find
			// it for this node.
			state.WriteAllBytes("/state/" + id + ".bin", Encoding.ASCII.GetBytes("fx_5_0"));
			var node = new NodeDTO { Id = id, Name = "shader", SystemName = systemName, Params = new ParameterDTO[0] };
			var patch = new PatchDTO { Nodes = new[] { node }, Patches = new NodeDTO[0], Groups = new NodeGroupDTO[0], Links = new LinkDTO[0] };

			patch.LoadPatch(project.MainGraph.RootPatch, project, lister, new NullVersionRenamer(), new NullLogger(), new NullSystemNotification(), state, null);

			// The node instance must hold exactly the bytes that were written to its state file.
			Assert.Equal(Encoding.ASCII.GetBytes("fx_5_0"), ((IBinarySerializable)project.MainGraph.RootPatch.FindNode(id).NodeInstance).BinaryData);
		}
	}
}
