/*
 * Tests for the library's maths, vector, collection, string, timing, animation, spline and
 * renderer helpers, mostly pure functions checked with small hand-worked values. Several tests
 * focus on edge cases: empty or null inputs, indices that wrap, spreads whose buffer is longer
 * than their slice count, and state kept from one call to the next. The renderer tests read a
 * private layerContext field by reflection to see whether cameras pushed during rendering are
 * popped again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SeldaVik.API;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Graphics.Geometry;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Compositing;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Library.Graphics.Direct3D11;
using SeldaVik.Library.Animation;
using SeldaVik.Library.Collections.Generators;
using SeldaVik.Library.Collections.Reductions;
using SeldaVik.Library.Collections.Spreads;
using SeldaVik.Library.Generic;
using SeldaVik.Library.Maths;
using SeldaVik.Library.Strings;
using SeldaVik.Library.Timing;
using SeldaVik.Runtime;
using SharpDX;
using SharpDX.Direct3D11;
using Xunit;

namespace SeldaVik.Tests
{
	public class LibraryMathsTests
	{
		/// <summary>
		/// With the rotation given in degrees, the point (1, 0, 0) is scaled by 2 to (2, 0, 0).
		/// Turning 90° about Y takes it to (0, 0, −2), and the translation by (10, 0, 0) gives (10,
		/// 0, −2). The inverse takes it back to X = 1.
		/// </summary>
		[Fact]
		public void Transform3dScalesThenRotatesThenTranslates()
		{
			var m = Transforms.Transform3d(new Vector3(10, 0, 0), new Vector3(2, 2, 2), new Vector3(0, 90, 0));
			var p = Vector3.TransformCoordinate(new Vector3(1, 0, 0), m);
			Assert.Equal(10f, p.X, 3);
			Assert.Equal(0f, p.Y, 3);
			Assert.Equal(-2f, p.Z, 3);

			var back = Vector3.TransformCoordinate(p, Transforms.Invert(m));
			Assert.Equal(1f, back.X, 3);
			Assert.Equal(4f, Transforms.UniformScale(Transforms.Identity(), 4f).M22);
		}

		[Fact]
		public void EulerSetAndGetRoundTripInDegrees()
		{
			var q = Quaternions.EulerSet(30f, -60f, 45f);
			Quaternions.EulerGet(q, out float pitch, out float yaw, out float roll);
			Assert.Equal(30f, pitch, 2);
			Assert.Equal(-60f, yaw, 2);
			Assert.Equal(45f, roll, 2);
		}

		/// <summary>
		/// The output range is used in order even when given reversed. In the first case 0.5 maps
		/// halfway to 5; in the second, 2 lies past the input maximum and clamps to 0; in the
		/// third, −1 lies before the minimum and clamps to 10. A zero-width input range (1 to 1)
		/// gives 0.
		/// </summary>
		[Theory]
		[InlineData(0.5f, 0f, 1f, 10f, 0f, 5f)]
		[InlineData(2f, 0f, 1f, 10f, 0f, 0f)]
		[InlineData(-1f, 0f, 1f, 10f, 0f, 10f)]
		[InlineData(3f, 1f, 1f, 0f, 10f, 0f)]
		public void MapClampClampsToTheOrderedOutputRangeAndZeroWidthGivesZero(float input, float inMin, float inMax, float outMin, float outMax, float expected)
		{
			Assert.Equal(expected, ValueMaps.MapClamp(input, inMin, inMax, outMin, outMax), 4);
		}

		/// <summary>
		/// Hue wraps by whole turns. With saturation 1 and lightness 0.5, hue 0 gives red and 1/3
		/// gives green. Hue 4/3 wraps to 1/3 and gives green again, while −1/3 wraps to 2/3 and
		/// gives blue. Alpha is passed through unchanged.
		/// </summary>
		[Theory]
		[InlineData(0f, 1f, 0f, 0f)]
		[InlineData(1f / 3f, 0f, 1f, 0f)]
		[InlineData(4f / 3f, 0f, 1f, 0f)]
		[InlineData(-1f / 3f, 0f, 0f, 1f)]
		public void HslJoinWrapsTheHueAroundTheColourWheel(float hue, float red, float green, float blue)
		{
			var c = ColorFunctors.HSLJoin(hue, 1f, 0.5f, 0.25f);
			Assert.Equal(red, c.Red, 3);
			Assert.Equal(green, c.Green, 3);
			Assert.Equal(blue, c.Blue, 3);
			Assert.Equal(0.25f, c.Alpha);
		}

		/// <summary>
		/// The index wraps into the count: −1 in 4 gives 3, 9 in 4 gives 1, and a count of 0 gives
		/// 0 instead of dividing by zero.
		/// </summary>
		[Theory]
		[InlineData(-1, 4, 3f)]
		[InlineData(9, 4, 1f)]
		[InlineData(5, 0, 0f)]
		public void SliceIndexWrapsNegativeAndLargeIndices(int index, int count, float expected)
		{
			Assert.Equal(expected, Arithmetic.SliceIndex(index, count));
		}

		/// <summary>
		/// The vertical segment at x = 0.5 crosses at (0.5, 0). The line x = 3 would meet the
		/// extended first segment but lies outside it, and the parallel segment at y = 1 never
		/// meets it.
		/// </summary>
		[Fact]
		public void SegmentsIntersectOnlyWithinBothSegments()
		{
			var a = Segments2d.Join(new Vector2(-1, 0), new Vector2(1, 0));
			Assert.True(Segments2d.Intersects(a, Segments2d.Join(new Vector2(0.5f, -1), new Vector2(0.5f, 1)), out Vector2 hit));
			Assert.Equal(new Vector2(0.5f, 0), hit);
			Assert.False(Segments2d.Intersects(a, Segments2d.Join(new Vector2(3, -1), new Vector2(3, 1)), out hit));
			Assert.False(Segments2d.Intersects(a, Segments2d.Join(new Vector2(-1, 1), new Vector2(1, 1)), out hit));
		}

		/// <summary>
		/// For a straight curve along X, offsetting moves the controls one unit across the line
		/// while keeping their X at 1 and 2. The side is not fixed by this test, hence the absolute
		/// value.
		/// </summary>
		[Fact]
		public void OffsetOfAStraightCurveKeepsItsControlsOnTheOffsetLine()
		{
			var curve = new Core.Maths.CubicBezierSegment2
			{
				From = new Vector2(0, 0), Control1 = new Vector2(1, 0), Control2 = new Vector2(2, 0), To = new Vector2(3, 0)
			};
			var offset = curve.Offset(1f);
			Assert.Equal(1f, Math.Abs(offset.Control1.Y), 3);
			Assert.Equal(1f, offset.Control1.X, 3);
			Assert.Equal(2f, offset.Control2.X, 3);
		}

		/// <summary>
		/// The box runs from (1, 1, 1) to (5, 3, 3). The UV transform must send its minimum to 0
		/// and its maximum to 1 on the axes checked.
		/// </summary>
		[Fact]
		public void BoxTransformsMapTheUnitCubeOntoTheBoxAndTheBoxOntoUv()
		{
			var box = new BoundingBox(new Vector3(1, 1, 1), new Vector3(5, 3, 3));
			var m = BoundingBoxFunctionss.GetTransform(box, true);
			Assert.Equal(new Vector3(5, 4, 4), Vector3.TransformCoordinate(new Vector3(0.5f, 0.5f, 0.5f), m));

			var uv = BoundingBoxFunctionss.TransformUv(box, Vector3.Zero, Vector3.One, Vector3.Zero);
			var low = Vector3.TransformCoordinate(box.Minimum, uv);
			var high = Vector3.TransformCoordinate(box.Maximum, uv);
			Assert.Equal(0f, low.X, 4);
			Assert.Equal(0f, low.Z, 4);
			Assert.Equal(1f, high.X, 4);
			Assert.Equal(1f, high.Y, 4);
		}

		/// <summary>
		/// Element indices are taken modulo 16: −1 becomes 15, which is M44, and 16 becomes 0,
		/// which is M11.
		/// </summary>
		[Fact]
		public void MatrixElementIndexWrapsModulo16()
		{
			var m = Matrix.Translation(1, 2, 3);
			Assert.Equal(m.M44, Transforms.GetElement(m, -1));
			Assert.Equal(m.M11, Transforms.GetElement(m, 16));
		}

		/// <summary>
		/// With its defaults, both scale terms are 1 and M32 is 0.
		/// </summary>
		[Fact]
		public void PerspectiveOffCenterWithItsDefaultsIsASquareCenteredProjection()
		{
			var m = Transforms.PerpectiveOffCenter();
			Assert.Equal(1f, m.M11);
			Assert.Equal(1f, m.M22);
			Assert.Equal(0f, m.M32);
		}
	}

	public class LibraryVectorJoinTests
	{
		[Fact]
		public void JoinsPlaceTheirComponentsAndSplitsReadThemBack()
		{
			// The xYz join puts the scalar in the middle: (1, 2) with 5 gives (1, 5, 2).
			Assert.Equal(new Vector3(1, 5, 2), VectorsJoin.Vector3dxYzJoin(new Vector2(1, 2), 5));
			Assert.Equal(new Vector3(1, 2, 3), VectorsJoin.Vector3dJoin(1, 2, 3));

			VectorsSplit.Size2Split(VectorsJoin.Size2dJoin(640, 480), out int x, out int y);
			Assert.Equal(640, x);
			Assert.Equal(480, y);
		}

		[Fact]
		public void TransformCoordinateVectorAppliesTheWholeMatrix()
		{
			// Scaling by 2 and then translating by (1, 0, 0) takes (1, 1, 1) to (2, 2, 2) and then
			// to (3, 2, 2).
			var p = Vectors3Ops.TransformCoordinateVector(Matrix.Scaling(2) * Matrix.Translation(1, 0, 0), new Vector3(1, 1, 1));
			Assert.Equal(new Vector3(3, 2, 2), p);
		}
	}

	public class LibraryCollectionsTests
	{
		/// <summary>
		/// The buffer can be longer than the slice count, so only the first SliceCount items count
		/// as content.
		/// </summary>
		private static T[] Slices<T>(Spread<T> spread)
		{
			return spread.Buffer.Take(spread.SliceCount).ToArray();
		}

		/// <summary>
		/// Counts 2, −1 and 1 give "a" twice, no "b" (the negative count acts as zero) and "c"
		/// once. The former indices 0, 0 and 2 point back into the input. Empty inputs must reset
		/// both outputs to zero slices.
		/// </summary>
		[Fact]
		public void SelectRepeatsEachItemAndClampsNegativeCounts()
		{
			var output = new Spread<string>();
			var former = new Spread<int>();
			SpreadOperations.Select(new Spread<string>(new[] { "a", "b", "c" }), new Spread<int>(new[] { 2, -1, 1 }), ref output, ref former);
			Assert.Equal(new[] { "a", "a", "c" }, Slices(output));
			Assert.Equal(new[] { 0, 0, 2 }, Slices(former));

			SpreadOperations.Select(new Spread<string>(), new Spread<int>(), ref output, ref former);
			Assert.Equal(0, output.SliceCount);
			Assert.Equal(0, former.SliceCount);
		}

		/// <summary>
		/// The null at index 0 is passed over without being compared to "b", so the search finds
		/// index 1.
		/// </summary>
		[Fact]
		public void FirstIndexOfSkipsNullItems()
		{
			Assert.Equal(1, SpreadOperations.FirstIndexOf(new Spread<string>(new[] { null, "b" }), "b", out bool isFound));
			Assert.True(isFound);
		}

		[Fact]
		public void ConcatScalarKeepsArgumentOrder()
		{
			var output = new Spread<int>();
			SpreadOperations.ConcatScalar(ref output, 3, 1, 2);
			Assert.Equal(new[] { 3, 1, 2 }, Slices(output));
		}

		/// <summary>
		/// Index −1 wraps to the last item, 30, and index 4 wraps to 4 mod 3 = 1, which is 20.
		/// Empty and null lists give the default 0, and a null list counts as 0 items.
		/// </summary>
		[Fact]
		public void ElementAtWrapsTheIndexAndEmptyListsGiveDefault()
		{
			var list = new[] { 10, 20, 30 };
			Assert.Equal(30, Add.ElementAt(list, -1));
			Assert.Equal(20, Add.ElementAt(list, 4));
			Assert.Equal(0, Add.ElementAt(new int[0], 2));
			Assert.Equal(0, Add.ElementAt<int>(null, 2));
			Assert.Equal(0, Add.Count<int>(null));
			Assert.Equal(3, Add.Count(list));
		}

		/// <summary>
		/// Three items are recorded with a limit of 2. A call that records nothing then reports 2
		/// held items, so the oldest one was dropped.
		/// </summary>
		[Fact]
		public void RecordKeepsOnlyTheLastElementCountItems()
		{
			var recorder = new RecordOperation<int>();
			recorder.Record(1, true, 0f, 2);
			recorder.Record(2, true, 0f, 2);
			recorder.Record(3, true, 0f, 2);
			Assert.Equal(2, recorder.Record(0, false, -1f, 2));
		}

		/// <summary>
		/// Subtraction folds from the first value, 10 − 3 − 2 = 5, and the product is 10 × 3 × 2 =
		/// 60. With no inputs the difference is 0 and the product is 1.
		/// </summary>
		[Theory]
		[InlineData(new float[] { 10, 3, 2 }, 5f, 60f)]
		[InlineData(new float[0], 0f, 1f)]
		public void GroupArithmeticFoldsAllInputs(float[] inputs, float difference, float product)
		{
			Assert.Equal(difference, GroupArithmetic.SubtractValue(inputs));
			Assert.Equal(product, GroupArithmetic.MultiplyValue(inputs));
		}

		[Fact]
		public void ReductionsReadOnlyTheLiveSlicesAndHaveIdentitiesForEmptyInput()
		{
			// The buffer holds four values but the slice count is 3, so the 100 is ignored. That
			// gives sum 6, product 6, max 3 and mean 6 / 3 = 2.
			var values = new Spread<float>(new float[] { 1, 2, 3, 100 }, 3);
			Assert.Equal(6f, Reductions.AddReductionNodeFloat(values));
			Assert.Equal(6f, Reductions.MultiplyReductionNode(values));
			Assert.Equal(3f, Reductions.MaxReductionNode(values));
			Assert.Equal(2f, Reductions.MeanReductionNode(values));

			var empty = new Spread<float>();
			Assert.Equal(0f, Reductions.AddReductionNodeFloat(empty));
			Assert.Equal(1f, Reductions.MultiplyReductionNode(empty));
			Assert.Equal(0f, Reductions.MinReductionNode(empty));
		}

		/// <summary>
		/// Slice i sets bit i, so true, false, true gives 1 + 4 = 5. Nine trues give 255 because
		/// the ninth is ignored, and null gives 0.
		/// </summary>
		[Fact]
		public void BitFieldWeighsOnlyTheFirstEightSlices()
		{
			Assert.Equal(5, Reductions.BitFieldNode(new Spread<bool>(new[] { true, false, true })));
			Assert.Equal(255, Reductions.BitFieldNode(new Spread<bool>(Enumerable.Repeat(true, 9))));
			Assert.Equal(0, Reductions.BitFieldNode(null));
		}

		/// <summary>
		/// The input 10 with width 2 keeps every value within 9 to 11. The same seed repeats the
		/// same 50 values, and another seed changes them.
		/// </summary>
		[Fact]
		public void RandomValuesStayWithinTheWidthAroundTheInputAndRepeatPerSeed()
		{
			var values = Slices(new RandomGenerators1d().FloatRandomGenerator(10f, 2f, 42, 50));
			Assert.Equal(50, values.Length);
			Assert.All(values, v => Assert.InRange(v, 9f, 11f));
			Assert.Equal(values, Slices(new RandomGenerators1d().FloatRandomGenerator(10f, 2f, 42, 50)));
			Assert.NotEqual(values, Slices(new RandomGenerators1d().FloatRandomGenerator(10f, 2f, 43, 50)));
		}

		[Fact]
		public void StaticValuePassesTheSameObject()
		{
			var o = new object();
			Static.StaticValue(o, out object output);
			Assert.Same(o, output);
		}
	}

	public class LibraryStringsTests
	{
		/// <summary>
		/// The separator goes only between items, so no items and a null item array both give an
		/// empty string.
		/// </summary>
		[Fact]
		public void JoinPutsTheSeparatorOnlyBetweenItems()
		{
			Assert.Equal("a-b-c", StringArraysFunctions.Join("-", "a", "b", "c"));
			Assert.Equal("", StringArraysFunctions.Join("-"));
			Assert.Equal("", StringArraysFunctions.Join((string[])null, ","));
		}
	}

	public class LibraryTimingTests
	{
		/// <summary>
		/// A minimal frame context. RunFrame raises the begin-frame and end-frame events back to
		/// back and times them, so any delay a handler adds shows up in the returned time.
		/// </summary>
		private class FrameContext : IFlareContext
		{
			public AppMode AppMode => default(AppMode);
			public TimeSpan Time { get; set; }
			public TimeSpan Elapsed => TimeSpan.Zero;
			public Core.ILogger LogConsole => null;
			public event EventHandler OnBeginFrame;
			public event EventHandler OnEndEvaluate;
			public event EventHandler OnTimeSet;
			public event EventHandler OnEndFrame;
			public TimeSpan EvaluationTime => TimeSpan.Zero;
			public bool IsTimeExternallyControlled { get; set; }
			public void RegisterEndFrameAction(Action action) { }

			public TimeSpan RunFrame()
			{
				var watch = System.Diagnostics.Stopwatch.StartNew();
				OnBeginFrame?.Invoke(this, EventArgs.Empty);
				OnEndFrame?.Invoke(this, EventArgs.Empty);
				return watch.Elapsed;
			}
		}

		/// <summary>
		/// Enabled with 50, the limiter holds the frame for at least 19 ms. Disabled, or after
		/// disposal, the frame returns well under the 500 ms bound, so Dispose must also stop the
		/// holding.
		/// </summary>
		[Fact]
		public void FrameLimiterHoldsTheFrameUntilItsDurationOnlyWhenEnabled()
		{
			var context = new FrameContext();
			using (var limiter = new FrameLimiterNode(context))
			{
				limiter.Do(true, 50f);
				Assert.True(context.RunFrame().TotalMilliseconds >= 19.0);

				limiter.Do(false, 1f);
				Assert.True(context.RunFrame().TotalMilliseconds < 500.0);
			}
			Assert.True(context.RunFrame().TotalMilliseconds < 500.0);
		}

		/// <summary>
		/// The window runs from 1000 to 3000 ms and both ends count as inside. Elapsed time and
		/// progress are clamped to the window: 500 gives 0 and 0, 1500 gives 500 ms and 500 / 2000
		/// = 0.25, and 3500 stays at 2000 ms and 1.
		/// </summary>
		[Theory]
		[InlineData(500, false, 0, 0f)]
		[InlineData(1000, true, 0, 0f)]
		[InlineData(1500, true, 500, 0.25f)]
		[InlineData(3000, true, 2000, 1f)]
		[InlineData(3500, false, 2000, 1f)]
		public void BetweenHoldsItsOutputOnlyInsideTheWindowBoundariesIncluded(int currentMs, bool inside, int elapsedMs, float progress)
		{
			TimespanOperators.BetweenTimeSpan(TimeSpan.FromMilliseconds(currentMs), TimeSpan.FromMilliseconds(1000), TimeSpan.FromMilliseconds(3000),
				out bool output, out TimeSpan elapsed, out float p);
			Assert.Equal(inside, output);
			Assert.Equal(TimeSpan.FromMilliseconds(elapsedMs), elapsed);
			Assert.Equal(progress, p, 4);
		}

		/// <summary>
		/// Equal times do not count as crossing. Being below the reference gives zero overtime, not
		/// a negative one. Three seconds against two gives a crossing with 1 s of overtime.
		/// </summary>
		[Fact]
		public void CrossoverNeedsToPassTheReferenceAndNeverGivesNegativeOvertime()
		{
			TimespanOperators.Crossover(TimeSpan.FromSeconds(2), TimeSpan.FromSeconds(2), out bool crossed, out TimeSpan overtime);
			Assert.False(crossed);
			Assert.Equal(TimeSpan.Zero, overtime);

			TimespanOperators.Crossover(TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(2), out crossed, out overtime);
			Assert.Equal(TimeSpan.Zero, overtime);

			TimespanOperators.Crossover(TimeSpan.FromSeconds(3), TimeSpan.FromSeconds(2), out crossed, out overtime);
			Assert.True(crossed);
			Assert.Equal(TimeSpan.FromSeconds(1), overtime);
		}

		/// <summary>
		/// The first call starts at 0. From 5 to 6 the watch runs at speed 2 and reaches 2. From 6
		/// to 9 it is paused and stays at 2. From 9 to 10 it adds another 1 × 2, reaching 4. Reset
		/// brings it back to 0.
		/// </summary>
		[Fact]
		public void StopwatchStartsAtZeroScalesBySpeedAndSkipsPausedTime()
		{
			var watch = new FloatTimeAnimations();
			Assert.Equal(0f, watch.Stopwatch(5f, true, 2f));
			Assert.Equal(2f, watch.Stopwatch(6f, true, 2f));
			Assert.Equal(2f, watch.Stopwatch(9f, false, 2f));
			Assert.Equal(4f, watch.Stopwatch(10f, true, 2f));
			Assert.Equal(0f, watch.Stopwatch(11f, true, 2f, reset: true));
		}

		/// <summary>
		/// With these arguments the first call gives 0. After that the output is one minus the
		/// phase: 0.25 gives 0.75 and 0.5 gives 0.5.
		/// </summary>
		[Fact]
		public void LfoInReverseRampsDownFromOne()
		{
			var lfo = new FloatTimeAnimations();
			Assert.Equal(0f, lfo.LFO(0f, true, 1f, true, false, out _));
			Assert.Equal(0.75f, lfo.LFO(0.25f, true, 1f, true, false, out _), 4);
			Assert.Equal(0.5f, lfo.LFO(0.5f, true, 1f, true, false, out _), 4);
		}
	}

	public class LibraryAnimationTests
	{
		/// <summary>
		/// The node keeps state between calls: it is true on the first call, false afterwards, and
		/// true again whenever its argument is true.
		/// </summary>
		[Fact]
		public void FirstFrameIsTrueOnceThenFollowsForce()
		{
			var node = new BoolAnimations();
			Assert.True(node.FirstFrame(false));
			Assert.False(node.FirstFrame(false));
			Assert.True(node.FirstFrame(true));
		}

		/// <summary>
		/// The first call reports a change even for null, a second null reports none, and "a"
		/// reports one. None of these comparisons may throw on null.
		/// </summary>
		[Fact]
		public void ChangeComparesNullValuesWithoutThrowing()
		{
			var change = new GenericAnimations<string>();
			change.Change(null, out bool first);
			change.Change(null, out bool same);
			change.Change("a", out bool changed);
			Assert.True(first);
			Assert.False(same);
			Assert.True(changed);
		}

		/// <summary>
		/// The first call returns its input. Halfway through a one-second filter, the output lies
		/// strictly between the start and the target. The reset flag makes the output jump straight
		/// to the new input.
		/// </summary>
		[Fact]
		public void LinearFilterStartsAtTheInputAndMovesTowardsTheTarget()
		{
			var filter = new LinearFilterLibrary2();
			var start = filter.Filter(TimeSpan.Zero, Vector3.Zero, 1f);
			Assert.Equal(Vector3.Zero, start);

			var half = filter.Filter(TimeSpan.FromSeconds(0.5), new Vector3(10, 0, 0), 1f);
			Assert.InRange(half.X, 0.01f, 9.99f);

			var reset = filter.Filter(TimeSpan.FromSeconds(0.6), new Vector3(-3, 0, 0), 1f, true);
			Assert.Equal(new Vector3(-3, 0, 0), reset);
		}

		/// <summary>
		/// Before the first enabled call the output is 0. Once a value is drawn, disabled calls
		/// keep returning that same value.
		/// </summary>
		[Fact]
		public void RandomHoldsItsLastValueWhileDisabled()
		{
			var node = new Randomize();
			Assert.Equal(0f, node.Random(false));
			var value = node.Random(true);
			Assert.InRange(value, 0f, 1f);
			Assert.Equal(value, node.Random(false));
		}

		/// <summary>
		/// The gate opens on its trigger and stays open on later calls without one, until reset
		/// closes it.
		/// </summary>
		[Fact]
		public void GateResetClosesAnOpenGate()
		{
			var gate = new BoolTimeAnimations();
			Assert.True(gate.Gate(0f, true));
			Assert.True(gate.Gate(1f, false));
			Assert.False(gate.Gate(1.5f, false, reset: true));
		}
	}

	public class LibrarySplineVertexTests
	{
		/// <summary>
		/// Four vertices, (0, 0), (1, 0), (0, 1) and (1, 1), joined by two triangles that share the
		/// edge from (1, 0) to (0, 1). Vertices 0 and 3 are therefore never neighbours.
		/// </summary>
		private class Strip : IGeometryBuilder
		{
			public void Construct(Action<Vector3, Vector3, Vector2> appendVertex, Action<Int3> appendTriangle)
			{
				for (int i = 0; i < 4; i++)
				{
					appendVertex(new Vector3(i % 2, i / 2, 0), Vector3.UnitZ, Vector2.Zero);
				}
				appendTriangle(new Int3(0, 1, 2));
				appendTriangle(new Int3(1, 3, 2));
			}
		}

		/// <summary>
		/// Four splines of two points give 8 points. Since there are only four vertices, the four
		/// distinct starts must use every vertex once.
		/// </summary>
		[Fact]
		public void SplinesWithNoIdenticalStartBeginAtDistinctVertices()
		{
			var normals = new Spread<Vector3>();
			var points = new SplineVertexGenerator().Apply(new Strip(), ref normals, 4, 2, 0, preventIdenticalInitial: true);
			Assert.Equal(8, points.SliceCount);
			var starts = new HashSet<Vector3>();
			for (int spline = 0; spline < 4; spline++)
				starts.Add(points[spline * 2]);
			Assert.Equal(4, starts.Count);
		}

		/// <summary>
		/// Three splines of five points give 15 points and 15 normals. No step may jump between (0,
		/// 0) and (1, 1), which share no edge. A new generator with seed 7 must reproduce the same
		/// buffer.
		/// </summary>
		[Fact]
		public void SplinesWalkAlongTriangleEdgesAndRepeatPerSeed()
		{
			var generator = new SplineVertexGenerator();
			var normals = new Spread<Vector3>();
			var points = generator.Apply(new Strip(), ref normals, 3, 5, 7);
			Assert.Equal(15, points.SliceCount);
			Assert.Equal(15, normals.SliceCount);

			for (int spline = 0; spline < 3; spline++)
			{
				for (int j = 1; j < 5; j++)
				{
					var from = points[spline * 5 + j - 1];
					var to = points[spline * 5 + j];
					Assert.False(from == new Vector3(0, 0, 0) && to == new Vector3(1, 1, 0));
					Assert.False(from == new Vector3(1, 1, 0) && to == new Vector3(0, 0, 0));
				}
			}

			var again = new SplineVertexGenerator().Apply(new Strip(), ref normals, 3, 5, 7);
			Assert.Equal(points.Buffer, again.Buffer);
		}

		/// <summary>
		/// With a limit of 0, no vertex lies below it, so there is no start and the result is
		/// empty. A null builder also gives an empty result.
		/// </summary>
		[Fact]
		public void NoStartVertexBelowMaxYOrNoBuilderGivesAnEmptySpread()
		{
			var normals = new Spread<Vector3>();
			Assert.Equal(0, new SplineVertexGenerator().Apply(new Strip(), ref normals, 1, 3, 0, useMaxY: true, maxYInitial: 0f).SliceCount);
			Assert.Equal(0, new SplineVertexGenerator().Apply(null, ref normals).SliceCount);
		}

		/// <summary>
		/// With a limit of 0.5, splines start on the y = 0 row. Going up is possible from there, so
		/// the second point must never be lower than the first.
		/// </summary>
		[Fact]
		public void GoingUpNeverStepsDownWhileAHigherNeighbourExists()
		{
			var normals = new Spread<Vector3>();
			var points = new SplineVertexGenerator().Apply(new Strip(), ref normals, 4, 2, 3, tryGoUpIfPossible: true, useMaxY: true, maxYInitial: 0.5f);
			for (int spline = 0; spline < 4; spline++)
			{
				Assert.True(points[spline * 2 + 1].Y >= points[spline * 2].Y);
			}
		}
	}

	public class LibraryMixerTests
	{
		/// <summary>
		/// A blend unit with no texture gives the mixer nothing to draw, so it must return null.
		/// </summary>
		[Fact]
		public void MultiMixerWithoutATexturedUnitDrawsNothingAndGivesNoResult()
		{
			using (var device = new Direct3D11GraphicsDevice(new GraphicsBTests.BlankShaders(), DeviceCreationFlags.BgraSupport, new GraphicsDeviceConfiguration()))
			using (var mixer = new MultiMixer(device))
			{
				Assert.Null(mixer.Apply(1280, 720, new[] { new BlendUnit() }));
			}
		}
	}

	public class LibraryRendererTests
	{
		/// <summary>
		/// Each renderer's private layerContext field is read and its camera noted before
		/// rendering. With no camera given, each renderer must leave that same camera in place
		/// afterwards, so whatever it pushed has been popped.
		/// </summary>
		[Fact]
		public void RenderersWithoutACameraPopTheDefaultCameraTheyPushed()
		{
			using (var device = new Direct3D11GraphicsDevice(new GraphicsBTests.BlankShaders(), DeviceCreationFlags.BgraSupport, new GraphicsDeviceConfiguration()))
			using (var texture = new TextureRenderer(device))
			using (var colorDepth = new ColorDepthRenderer(device))
			using (var compute = new TextureRendererCompute(device))
			using (var progressive = new TextureRendererProgressive(device))
			{
				var contexts = new object[] { texture, colorDepth, compute, progressive }.Select(r => (RenderLayerContext)r.GetType().GetField("layerContext", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(r)).ToArray();
				var cameras = contexts.Select(c => c.Camera).ToArray();
				RenderThroughEach(texture, colorDepth, compute, progressive, 4, new Camera[4]);

				for (int i = 0; i < contexts.Length; i++)
					Assert.Same(cameras[i], contexts[i].Camera);
			}
		}

		/// <summary>
		/// After one opaque pass and a detach, the context's camera must be the one it had before.
		/// </summary>
		[Fact]
		public void ForwardRendererDetachCameraPopsEveryCameraItsOpaquePassPushed()
		{
			using (var device = new Direct3D11GraphicsDevice(new GraphicsBTests.BlankShaders(), DeviceCreationFlags.BgraSupport, new GraphicsDeviceConfiguration()))
			using (var context = new RenderLayerContext(device, device.GraphicsContext))
			{
				var renderer = new SeldaVik.Graphics.Direct3D11.SceneRenderer.ForwardRenderer(device);
				var before = context.Camera;
				var camera = new Camera();
				renderer.SetTargetBuffer(new Size2(4, 4), MsaaSampleCount.One, SharpDX.DXGI.Format.R8G8B8A8_UNorm);
				renderer.BeginOpaquePass(context, camera);
				renderer.EndOpaquePass(context);
				renderer.DetachCamera(context, camera);
				renderer.Dispose();
				Assert.Same(before, context.Camera);
			}
		}

		/// <summary>
		/// The 8 × 4 target has an aspect of 2, not the cameras' 3, so any override left behind
		/// would show. Every camera must have 3 again after rendering.
		/// </summary>
		[Fact]
		public void RenderersGiveACameraBackTheAspectRatioItHadBefore()
		{
			using (var device = new Direct3D11GraphicsDevice(new GraphicsBTests.BlankShaders(), DeviceCreationFlags.BgraSupport, new GraphicsDeviceConfiguration()))
			using (var texture = new TextureRenderer(device))
			using (var colorDepth = new ColorDepthRenderer(device))
			using (var compute = new TextureRendererCompute(device))
			using (var progressive = new TextureRendererProgressive(device))
			{
				var cameras = Enumerable.Range(0, 4).Select(i => new Camera { AspectRatio = 3f }).ToArray();
				RenderThroughEach(texture, colorDepth, compute, progressive, 8, cameras);

				Assert.All(cameras, c => Assert.Equal(3f, c.AspectRatio));
			}
		}

		/// <summary>
		/// Renders an empty layer list width x 4 through each of the four texture renderers, the
		/// i-th with cameras[i] (null for none).
		/// </summary>
		static void RenderThroughEach(TextureRenderer texture, ColorDepthRenderer colorDepth, TextureRendererCompute compute, TextureRendererProgressive progressive, int width, Camera[] cameras)
		{
			// The same empty layer list is rendered by all four renderers; only the target width
			// and the cameras vary between the tests.
			var layers = new Spread<RenderLayerItem>();
			texture.RenderToTexture(layers, true, new Color4(0f), true, width, 4, true, SharpDX.DXGI.Format.R8G8B8A8_UNorm, MsaaSampleCount.One, cameras[0]);
			colorDepth.Render2(layers, new Color4(0f), true, width, 4, true, cameras[1], out _);
			compute.RenderToTexture(layers, true, new Color4(0f), true, width, 4, true, SharpDX.DXGI.Format.R8G8B8A8_UNorm, cameras[2]);
			progressive.RenderToTexture(layers, true, new Color4(0f), true, width, 4, true, SharpDX.DXGI.Format.R8G8B8A8_UNorm, MsaaSampleCount.One, cameras[3]);
		}
	}
}
