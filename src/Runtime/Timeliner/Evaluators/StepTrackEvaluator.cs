/*
 * Evaluates step tracks, where each keyframe's value holds unchanged until the next keyframe
 * begins and nothing is blended. A time is first checked against the track's own edge handling
 * and, if that returns nothing, matched to a keyframe span by a linear scan; an empty track yields
 * the default given at construction. GetValue maps the time through the track's play-mode sampling
 * before this, whereas Update feeds the result to a caller-supplied setter. Typed subclasses fix
 * the defaults to false, zero and an empty string.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Timeliner.Evaluators
{
	[ComVisible(false)]
	public class StepTrackEvaluator<TValue> : ITrackEvaluator, ITrackEvaluator<TValue>, IDisposable
	{
		private readonly NodeProperty nodeProperty;
		private readonly StepTrack<TValue> track;
		private TValue defaultValue;

		private readonly Action<TValue> updateAction;
		/// <summary>
		/// Not readonly because Dispose clears it, so the callback runs at most once.
		/// </summary>
		private Action disposeAction;

		public ITrack Track
		{
			get { return this.track; }
		}

		public NodeProperty Property
		{
			get { return this.nodeProperty; }
		}

		public StepTrackEvaluator(StepTrack<TValue> track, NodeProperty nodeProperty, Action<TValue> setValueAction, TValue defaultValue, Action disposeAction)
		{
			this.nodeProperty = nodeProperty;
			this.track = track;
			this.defaultValue = defaultValue;
			updateAction = setValueAction;
			this.disposeAction = disposeAction;
		}

		/// <summary>
		/// Update uses GetValue2, which skips the play-mode time mapping that GetValue applies.
		/// </summary>
		public void Update(float time)
		{
			// With no setter or no keyframes nothing is pushed, so the target keeps its current
			// value instead of receiving the default.
			if (this.updateAction != null && this.track.KeyFrames.Count > 0)
			{
				// Get value
				TValue value = this.GetValue2(time, PlayMode.Once);

				// Update object
				this.updateAction(value);
			}
		}

		public TValue GetValue2(float time, PlayMode playMode)
		{
			TValue result = this.defaultValue;

			if (this.track.KeyFrames.Count == 0)
			{
				return result;
			}

			// The raw time is checked here, so the play mode has no effect on this path.
			var edgeCase = this.track.CheckEdgeCase(time);
			if (edgeCase != null)
				return edgeCase.Value;

			return this.SequentialSeek(time);
		}

		public TValue GetValue(float time, PlayMode playMode)
		{
			TValue result = this.defaultValue;

			if (this.track.KeyFrames.Count == 0)
			{
				return result;
			}

			time = this.track.GetSamplingTime(time, playMode);

			// Is it before the first or after the last frame?
			var edgeCase = this.track.CheckEdgeCase(time);
			if (edgeCase != null)
				return edgeCase.Value;

			return this.SequentialSeek(time);
		}

		private TValue SequentialSeek(float time)
		{
			IReadOnlyList<Keyframe<TValue>> keyframes = this.track.KeyFrames;
			// Stops at Count - 1 because each span needs a following frame. For frames at 0 and 2
			// holding A and B, time 1 gives A because 0 <= 1 < 2. Spans are half-open, so time 2
			// falls outside the first span.
			for (int i = 0; i < keyframes.Count - 1; ++i)
			{
				Keyframe<TValue> current = keyframes[i];
				Keyframe<TValue> next = keyframes[i + 1];

				if (time >= current.Time && time < next.Time)
				{
					return current.Value;
				}
			}
			// Reached only if no span matches, for example with a NaN time.
			return this.defaultValue;
		}

		public void Dispose()
		{
			if (disposeAction != null)
			{
				disposeAction();
				// Cleared after the call so a repeated Dispose does nothing.
				disposeAction = null;
			}
		}
	}

	[ComVisible(false)]
	public class BoolTrackEvaluator : StepTrackEvaluator<bool>
	{
		public BoolTrackEvaluator(StepTrack<bool> track, NodeProperty nodeProperty, Action<bool> setValueAction, Action diposeAction)
			: base(track, nodeProperty, setValueAction, false, diposeAction)
		{
		}
	}

	[ComVisible(false)]
	public class IntTrackEvaluator : StepTrackEvaluator<int>
	{
		public IntTrackEvaluator(StepTrack<int> track, NodeProperty nodeProperty, Action<int> setValueAction, Action diposeAction)
			: base(track, nodeProperty, setValueAction, 0, diposeAction)
		{
		}
	}

	[ComVisible(false)]
	public class StringTrackEvaluator : StepTrackEvaluator<string>
	{
		public StringTrackEvaluator(StepTrack<string> track, NodeProperty nodeProperty, Action<string> setValueAction, Action diposeAction)
			: base(track, nodeProperty, setValueAction, "", diposeAction)
		{
		}
	}
}
