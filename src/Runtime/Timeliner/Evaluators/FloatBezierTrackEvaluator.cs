/*
 * Samples a float Bezier track at a given time. GetValue first remaps the time for the play mode.
 * It returns the track's boundary value when the time falls outside the keyframes. Otherwise it
 * walks the keyframes to find the segment containing the time and evaluates a cubic Bezier built
 * from the two keys and their handles. Update feeds the sampled value to the setter only when a
 * setter exists and the track has keyframes.
 */
using SharpDX;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using SeldaVik.Core.Maths;

namespace SeldaVik.Runtime.Timeliner.Evaluators
{
	[ComVisible(false)]
	public class FloatBezierTrackEvaluator : ITrackEvaluator, ITrackEvaluator<float>, IDisposable
	{
		private readonly NodeProperty nodeProperty;
		private readonly FloatBezierTrack track;

		private readonly Action<float> updateAction;
		private Action disposeAction;

		public ITrack Track
		{
			get { return this.track; }
		}

		public NodeProperty Property
		{
			get { return this.nodeProperty; }
		}

		public float Tolerance = 0.001f;

		public FloatBezierTrackEvaluator(FloatBezierTrack track, NodeProperty nodeProperty, Action<float> setValueAction, Action disposeAction)
		{
			this.nodeProperty = nodeProperty;
			this.track = track;

			updateAction = setValueAction;
			this.disposeAction = disposeAction;
		}

		public void Update(float time)
		{
			// An empty track leaves the target untouched instead of pushing the 0 that GetValue
			// would return.
			if (updateAction != null && this.track.KeyFrames.Count > 0)
			{
				// Get value
				float value = GetValue(time, PlayMode.Once);

				// Update object
				updateAction(value);
			}
		}

		public float GetValue(float time, PlayMode playMode)
		{
			float result = 0.0f;
			if (track.KeyFrames.Count == 0)
			{
				return result;
			}

			time = track.GetSamplingTime(time, playMode);

			// Is it before the first or after the last frame?
			var edgeCase = track.CheckEdgeCase(time);
			// A non-null edge result is returned as is, and the segment search is skipped.
			if (edgeCase != null)
				return edgeCase.Value;

			return SequentialSeek(time);
		}

		/// <summary>
		/// This is a linear scan from the first key, and it expects the keyframes to be sorted by
		/// time. It returns 0 when no segment contains the time.
		/// </summary>
		private float SequentialSeek(float time)
		{
			IReadOnlyList<FloatBezierKeyframe> keyframes = this.track.KeyFrames;
			for (int i = 0; i < keyframes.Count - 1; ++i)
			{
				FloatBezierKeyframe current = keyframes[i];
				FloatBezierKeyframe next = keyframes[i + 1];

				// Both bounds are inclusive. A time equal to a shared key matches the earlier
				// segment, where s becomes 1 and the curve ends at next.Value.
				if (time >= current.Time && time <= next.Time)
				{
					// With no interpolation, the segment holds the left key's value until the next
					// key is reached.
					if (current.NoInterpolation)
					{
						return current.Value;
					}

					// s is the fraction of the way through the segment. For example, keys at 2 and
					// 4 with time 3 give s = 0.5.
					float s = (time - current.Time) / (next.Time - current.Time);
					// The control points are absolute (time, value) pairs: the outer keys plus the
					// left key's right handle and the right key's left handle. s is passed
					// straight in as the curve parameter, and only Y is kept.
					var c1 = new Vector2(current.Time, current.Value);
					var c2 = new Vector2(current.RightHandleAbsoluteTime, current.RightHandleAbsoluteValue);
					var c3 = new Vector2(next.LeftHandleAbsoluteTime, next.LeftHandleAbsoluteValue);
					var c4 = new Vector2(next.Time, next.Value);

					return MathUtils.EvaluateBezier(s, c1, c2, c3, c4).Y;
				}
			}
			return 0;
		}

		public void Dispose()
		{
			if (disposeAction != null)
			{
				disposeAction();
				disposeAction = null;
			}
		}
	}
}
