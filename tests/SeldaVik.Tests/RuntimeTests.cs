/*
 * Tests the graph runtime by building patches from a stub lister, making operator nodes from
 * library methods by reflection, setting pin values and evaluating. The cases cover loading from
 * DTOs, loading a whole project with its global layout, keeping unknown nodes and bad links as
 * invalid, change-gated and collector operators, slicewise spreads, the switch node, link rules
 * and timeline playback. Most tests share one static application context. The timeline test
 * creates its own context so that it can drive the clock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Core.Application;
using SeldaVik.Core.Collections;
using SeldaVik.Core.DTO.ControlLayout;
using SeldaVik.Core.Engine;
using SeldaVik.Core.Logging;
using SeldaVik.Core.Model.Graph;
using SeldaVik.Core.Serialization.Graph;
using SeldaVik.Graph.Interface;
using SeldaVik.Graph.Model.Root;
using SeldaVik.Library.Maths;
using SeldaVik.Nodes.Automaton.Generic;
using SeldaVik.Nodes.Automaton.UI;
using SeldaVik.Runtime;
using SeldaVik.Runtime.ControlLayout;
using SeldaVik.Runtime.Graph;
using SeldaVik.Runtime.Timeliner;
using SeldaVik.UIKit;
using Newtonsoft.Json;
using Xunit;
using Zio;
using Zio.FileSystems;

namespace SeldaVik.Tests
{
	public class RuntimeTests
	{
		/// <summary>
		/// Lists nodes by system name the way the application's lister does; only nodes listed with
		/// alwaysRun start an evaluation, the others run when pulled.
		/// </summary>
		class Lister : IGlobalNodeLister, INodeBuilder
		{
			/// <summary>
			/// Maps each system name to a node factory. Adding a name twice replaces the earlier
			/// factory.
			/// </summary>
			readonly Dictionary<string, Func<object>> nodes = new Dictionary<string, Func<object>>();
			readonly HashSet<string> roots = new HashSet<string>();

			public Lister Add(string systemName, Func<object> create, bool alwaysRun = false)
			{
				nodes[systemName] = create;
				if (alwaysRun)
					roots.Add(systemName);
				return this;
			}

			public bool TryFindBySystemName(string systemname, out INodeMetadata metadata)
			{
				// Builds fresh metadata on each lookup and passes this lister as the builder, so
				// creating the node lands in CreateNode below. An unknown name yields null and
				// false, which loading turns into an invalid node.
				metadata = nodes.ContainsKey(systemname)
					? new NodeMetadata(new RootPatchNodeAttribute { SystemName = systemname, Name = systemname, AlwaysRun = roots.Contains(systemname) }, typeof(RootPatch), this)
					: null;
				return metadata != null;
			}

			public object CreateNode(Guid id, NodeInstanceCreationArguments args)
			{
				// Looks the factory up by the metadata's system name. A name that was never added
				// would throw, so TryFindBySystemName must have matched it first.
				return nodes[args.Metadata.SystemName]();
			}
		}

		static readonly FlareApplicationContext context = new FlareApplicationContext(new NullLogger());

		static RootPatch NewPatch()
		{
			var patch = new RootPatch();
			// The patch is initialised with the shared context before any node is created in it.
			patch.Initialize(context);
			return patch;
		}

		static INode Create(RootPatch patch, IGlobalNodeLister lister, string systemName)
		{
			INodeMetadata metadata;
			// The name must be listed; otherwise the test stops here with a clear failure.
			Assert.True(lister.TryFindBySystemName(systemName, out metadata));
			return patch.CreateNode(CommandSource.FromFile, new NodeCreationArgs(systemName, 0, 0, Guid.NewGuid()), new NodeInstanceCreationArguments(metadata));
		}

		static RootFunctionOperatorNode Operator(string method, Type type = null)
		{
			// Uses an empty list of friendly default providers.
			var node = new RootFunctionOperatorNode(new MethodOperatorGenerator(context, new FriendlyDefaultFactory(new IFriendlyDefaultProvider[0])));
			// GetMethod by name alone throws on overloaded names, so the method name must be
			// unique on Arithmetic or on the given type.
			node.SetMethod(null, (type ?? typeof(Arithmetic)).GetMethod(method));
			return node;
		}

		/// <summary>
		/// Sets the pin's user value directly. A missing pin makes FindPin give null, and this line
		/// then fails.
		/// </summary>
		static void SetInput(INode node, string pin, object value)
		{
			((IDataSinkPinInstance)node.FindPin(pin).RawInstance).SetUserValue(value);
		}

		static T Output<T>(INode node, string pin = "Output")
		{
			// T must match the pin's data type, or the cast throws.
			return ((IDataSource<T>)node.FindPin(pin).RawInstance).Value;
		}

		class PatchFactory : IRootPatchFactory
		{
			public RootPatch Create()
			{
				return new RootPatch();
			}
		}

		static NodeDTO NodeDto(Guid id, string systemName, params string[] pinValues)
		{
			// Pin values are named by position: NodeDto(add, "add", "0", "1") sets Input 1 to "0"
			// and Input 2 to "1".
			return new NodeDTO
			{
				Id = id,
				Name = systemName,
				Title = systemName,
				SystemName = systemName,
				Params = new ParameterDTO[0],
				Pins = pinValues.Select((v, i) => new ParameterDTO { Name = "Input " + (i + 1), Value = v }).ToArray()
			};
		}

		static LinkDTO LinkDto(Guid from, string fromPin, Guid to, string toPin)
		{
			return new LinkDTO { NodeId1 = from, PinId1 = fromPin, NodeId2 = to, PinId2 = toPin };
		}

		/// <summary>
		/// Loads the DTO into the root patch of a new project, as opening a project file does.
		/// </summary>
		static AbstractPatch Load(IGlobalNodeLister lister, NodeDTO[] nodes, params LinkDTO[] links)
		{
			// Builds a full project whose main graph creates nodes through the given lister and a
			// plain RootPatch factory.
			var project = new Project(new GlobalControlLayout(), context, new MainGraphFactory(context, lister, new PatchFactory()), new TimelineManagerBase(context), new ClipManagerBase());
			var dto = new PatchDTO { Nodes = nodes, Patches = new NodeDTO[0], Groups = new NodeGroupDTO[0], Links = links };
			var patch = project.MainGraph.RootPatch;
			// Loads into the project's root patch, using an in-memory file system and no-op
			// renamer, logger and notifier.
			dto.LoadPatch(patch, project, lister, new NullVersionRenamer(), new NullLogger(), new NullSystemNotification(), new MemoryFileSystem(), null);
			return patch;
		}

		/// <summary>
		/// Only add is listed as alwaysRun; mul is evaluated only when add pulls it.
		/// </summary>
		static readonly Lister arithmetic = new Lister()
			.Add("add", () => Operator("Add"), true)
			.Add("mul", () => Operator("Multiply"));

		[Fact]
		public void PatchLoadedFromItsDtoCreatesItsNodesBySystemNameAndLinksThem()
		{
			Guid add = Guid.NewGuid(), mul = Guid.NewGuid();

			// mul gives 3 × 4 = 12 and feeds add's Input 1 over its stored "0", so add gives 12 +
			// 1 = 13.
			var patch = Load(arithmetic,
				new[] { NodeDto(add, "add", "0", "1"), NodeDto(mul, "mul", "3", "4") },
				LinkDto(mul, "Output", add, "Input 1"));
			patch.Evaluate();

			// Nodes keep the order in which the DTO lists them.
			Assert.Equal(new[] { "add", "mul" }, patch.Nodes.Select(n => n.Metadata.SystemName));
			Assert.Equal(new[] { add, mul }, patch.Nodes.Select(n => n.Id));
			Assert.Single(patch.Links);
			Assert.Equal(13f, Output<float>(patch.FindNode(add)));
		}

		[Fact]
		public void GlobalLayoutHoldsTheControlOfTheWidgetNodeItNames()
		{
			Guid toggle = Guid.NewGuid();
			var fs = new MemoryFileSystem();
			// Writes a root patch file holding one toggle node, and a global layout that refers to
			// that node by its Guid.
			fs.WriteAllText("/root.flt", new PatchDTO { Version = "1.0", Nodes = new[] { NodeDto(toggle, "flt.ui.toggle") }, Patches = new NodeDTO[0], Groups = new NodeGroupDTO[0], Links = new LinkDTO[0] }.AsString(false));
			fs.WriteAllText("/globallayout.json", JsonConvert.SerializeObject(new ControlLayoutDTO { GridSnapSize = 40, Nodes = new[] { new ControlLayoutNodeDTO { Id = toggle, SizeX = 2, SizeY = 1 } } }));
			// The text provider is static, so it stays set for every later test in the same
			// process.
			InteractionContext.TextProvider = new TextProvider(new SharpDX.DirectWrite.Factory());
			var lister = new Lister().Add("flt.ui.toggle", () => new ToggleNode());
			var project = new Project(new GlobalControlLayout(), context, new MainGraphFactory(context, lister, new PatchFactory()), new TimelineManagerBase(context), new ClipManagerBase());

			new ProjectLoader(project, lister, new NullLogger(), new NullVersionRenamer(), new IProjectLoadTask[0], new NullSystemNotification()).Load(fs, "/root.flt", "/", null);

			// The layout entry's content must be the very ToggleButton that the loaded node
			// instance exposes, not a copy.
			var node = Assert.Single(project.GlobalLayout.MainLayout.Nodes);
			Assert.Same(((ToggleNode)node.Node.NodeInstance).ContentElement, Assert.IsType<ToggleButton>(node.Content));
		}

		[Fact]
		public void UnknownNodesAndLinksToMissingPinsAreKeptAsInvalid()
		{
			Guid add = Guid.NewGuid(), mul = Guid.NewGuid(), unknown = Guid.NewGuid();

			// add has no Input 9, and the node behind the second link is unknown, so neither link
			// can be made.
			var patch = Load(arithmetic,
				new[] { NodeDto(add, "add"), NodeDto(mul, "mul"), NodeDto(unknown, "no.such.node") },
				LinkDto(mul, "Output", add, "Input 9"),
				LinkDto(unknown, "Output", add, "Input 2"));

			Assert.Equal(new[] { add, mul }, patch.Nodes.Select(n => n.Id));
			Assert.Equal(unknown, Assert.Single(patch.InvalidNodes).Id);
			Assert.Empty(patch.Links);
			Assert.Equal(new[] { "Input 9", "Input 2" }, patch.InvalidLinks.Select(l => l.PinName2));
			// The refused link leaves Input 2 unconnected, and it is kept only in InvalidLinks.
			Assert.False(patch.FindNode(add).FindPin("Input 2").IsConnected);
		}

		[Fact]
		public void FunctionOperatorNodeEvaluatesLibraryMethod()
		{
			var patch = NewPatch();
			var node = Create(patch, new Lister().Add("mul", () => Operator("Multiply"), true), "mul");
			SetInput(node, "Input 1", 2.5f);
			SetInput(node, "Input 2", 4f);

			patch.Evaluate();

			// 2.5 × 4 = 10.
			Assert.Equal(10f, Output<float>(node));
		}

		public static class CollectingOperators
		{
			public static float Sum([SeldaVik.Runtime.Attributes.DataCollector] IReadOnlyList<float> values)
			{
				return values.Sum();
			}

			public static int Runs;

			[SeldaVik.Runtime.Attributes.IfAnyChanged]
			public static float Twice(float value)
			{
				Runs++;
				return value * 2;
			}
		}

		[Fact]
		public void IfAnyChangedOperatorRunsOnlyWhenAnInputChanged()
		{
			var patch = NewPatch();
			var node = Create(patch, new Lister().Add("twice", () => Operator("Twice", typeof(CollectingOperators)), true), "twice");
			// The pin takes its name from the method parameter value, capitalised to Value.
			SetInput(node, "Value", 3f);

			// Runs is static, so it is cleared right before the evaluations that are counted.
			CollectingOperators.Runs = 0;
			patch.Evaluate();
			patch.Evaluate();
			SetInput(node, "Value", 4f);
			patch.Evaluate();

			// The first evaluation runs, the second is skipped because Value is still 3, and the
			// third runs after the change to 4. That gives two runs and 4 × 2 = 8.
			Assert.Equal(2, CollectingOperators.Runs);
			Assert.Equal(8f, Output<float>(node));
		}

		[Fact]
		public void OperatorWithADataCollectorInputGetsItsCollectorPin()
		{
			var patch = NewPatch();
			var node = Create(patch, new Lister().Add("sum", () => Operator("Sum", typeof(CollectingOperators)), true), "sum");

			patch.Evaluate();

			// The collector parameter values becomes the single input pin Values. With nothing
			// connected, the sum is 0.
			Assert.Equal(new[] { "Values", "Output" }, node.Pins.Select(p => p.Name));
			Assert.IsAssignableFrom<IDataCollector<float>>(node.FindPin("Values").RawInstance);
			Assert.Equal(0f, Output<float>(node));
		}

		[Fact]
		public void SlicewiseNodeEvaluatesLibraryMethodPerSlice()
		{
			var patch = NewPatch();
			var lister = new Lister().Add("add", () =>
			{
				var node = new RootStatelessFunctionSlicewiseNode(new MethodLoopGenerator(context, new FriendlyDefaultFactory(new IFriendlyDefaultProvider[0])));
				node.SetMethod(null, typeof(Arithmetic).GetMethod("Add"));
				return node;
			}, true);
			var add = Create(patch, lister, "add");
			SetInput(add, "Input 1", new Spread<float>(new[] { 1f, 2f, 3f }));
			SetInput(add, "Input 2", new Spread<float>(new[] { 10f, 20f }));

			patch.Evaluate();

			// Spreads of lengths 3 and 2 give three results, with the shorter one repeating: 1+10,
			// 2+20, 3+10.
			Assert.Equal(new[] { 11f, 22f, 13f }, Output<Spread<float>>(add).ToArray());
		}

		/// <summary>
		/// The cases fit an index wrapped by the two inputs: 0 picks Input 1, while 1, -1 and 5 all
		/// pick Input 2.
		/// </summary>
		[Theory]
		[InlineData(0, 1f)]
		[InlineData(1, 2f)]
		[InlineData(-1, 2f)]
		[InlineData(5, 2f)]
		public void SwitchNodePicksItsInput(int index, float expected)
		{
			var patch = NewPatch();
			var node = Create(patch, new Lister().Add("switch", () => new SwitchGenericNode<float>(), true), "switch");
			SetInput(node, "Input 1", 1f);
			SetInput(node, "Input 2", 2f);
			SetInput(node, "Index", index);

			patch.Evaluate();

			Assert.Equal(expected, Output<float>(node));
		}

		[Fact]
		public void SwitchNodePullsOnlyTheInputItPicks()
		{
			var lister = new Lister()
				.Add("switch", () => new SwitchGenericNode<float>(), true)
				.Add("mul", () => Operator("Multiply"));
			var patch = NewPatch();
			var node = Create(patch, lister, "switch");
			var picked = Create(patch, lister, "mul");
			var other = Create(patch, lister, "mul");
			patch.AddLink(CommandSource.FromFile, picked.FindPin("Output"), node.FindPin("Input 1"));
			patch.AddLink(CommandSource.FromFile, other.FindPin("Output"), node.FindPin("Input 2"));
			SetInput(picked, "Input 1", 2f);
			SetInput(picked, "Input 2", 3f);
			SetInput(other, "Input 1", 4f);
			SetInput(other, "Input 2", 5f);

			patch.Evaluate();

			// The picked node gives 2 × 3 = 6. The other node is never pulled, so its output stays
			// at 0 instead of 20.
			Assert.Equal(6f, Output<float>(node));
			Assert.Equal(0f, Output<float>(other));
		}

		[Fact]
		public void LinksThatWouldBreakThePatchAreRefused()
		{
			var lister = new Lister().Add("mul", () => Operator("Multiply"));
			var patch = NewPatch();
			var first = Create(patch, lister, "mul");
			var second = Create(patch, lister, "mul");
			var third = Create(patch, lister, "mul");
			patch.AddLink(CommandSource.FromFile, first.FindPin("Output"), second.FindPin("Input 1"));

			// The same node's output into its own input is refused, and so is output to output.
			// Linking into the already connected Input 1 is refused unless the last argument is
			// true.
			Assert.False(PatchUtilities.CanCreate(first.FindPin("Output"), first.FindPin("Input 2"), false));
			Assert.False(PatchUtilities.CanCreate(first.FindPin("Output"), third.FindPin("Output"), false));
			Assert.False(PatchUtilities.CanCreate(third.FindPin("Output"), second.FindPin("Input 1"), false));
			Assert.True(PatchUtilities.CanCreate(third.FindPin("Output"), second.FindPin("Input 1"), true));
			// second's Output into first's Input 2 would close the loop first → second → first.
			Assert.False(PatchUtilities.CanCreateNonCircular(second.FindPin("Output"), first.FindPin("Input 2")));
			// Multiply has exactly two inputs, so a third pin does not exist.
			Assert.Null(first.FindPin("Input 3"));
		}

		[Fact]
		public void TimelinePlaysItsKeyframesIntoANodeInput()
		{
			// A separate context serves as the clock, whose Time the test sets by hand.
			var clock = new FlareApplicationContext(new NullLogger());
			var timeline = new TimelineManagerBase(clock);
			var patch = NewPatch();
			var mul = Create(patch, new Lister().Add("mul", () => Operator("Multiply"), true), "mul");
			SetInput(mul, "Input 2", 2f);
			var hierarchy = new[] { new HierarchyItem { UniqueId = patch.Id, NameGetter = () => "root" } };
			// Registers a track that drives mul's Input 1, while Input 2 stays 2.
			var track = (FloatBezierTrack)timeline.RegisterTrack(hierarchy, mul, (IDataSinkPinInstance)mul.FindPin("Input 1").RawInstance);
			track.AddKeyFrame(0f, 1f);
			track.AddKeyFrame(2f, 5f);

			clock.Time = TimeSpan.Zero;
			timeline.Player.Play();
			clock.Time = TimeSpan.FromSeconds(1);
			timeline.Evaluate();
			patch.Evaluate();
			// At 1 s the track is between its keys 1 and 5. The range checks only that the value
			// lies strictly between them, times 2, without assuming the curve's shape.
			Assert.InRange(Output<float>(mul), 2.02f, 9.98f);

			clock.Time = TimeSpan.FromSeconds(2.5);
			timeline.Evaluate();
			patch.Evaluate();
			Assert.Equal(TimeSpan.FromSeconds(2.5), timeline.Player.CurrentTime);
			// At 2.5 s the time is past the last key, and the result 10 shows the value holding at
			// 5 × 2.
			Assert.Equal(10f, Output<float>(mul));
			Assert.Same(track, Assert.Single(timeline.Timeline.Groups).Tracks.Single());

			timeline.Player.Pause();
			clock.Time = TimeSpan.FromSeconds(4);
			timeline.Evaluate();
			// Pause freezes CurrentTime at 2.5 s even though the clock moves on to 4 s.
			Assert.Equal(TimeSpan.FromSeconds(2.5), timeline.Player.CurrentTime);

			timeline.Player.externalControl = true;
			// With externalControl set, ManualTime drives CurrentTime instead of the clock.
			timeline.Player.ManualTime = TimeSpan.FromSeconds(0.5);
			timeline.Evaluate();
			Assert.Equal(TimeSpan.FromSeconds(0.5), timeline.Player.CurrentTime);

			timeline.Player.externalControl = false;
			// Stop sets the time back to zero and ends playback.
			timeline.Player.Stop();
			Assert.Equal(TimeSpan.Zero, timeline.Player.CurrentTime);
			Assert.False(timeline.Player.IsPlaying);
		}
	}
}
