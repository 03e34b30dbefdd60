/*
 * Evaluates a two-component vector animation by sampling separate float Bezier tracks for X and Y
 * at the same time and play mode. The composite track is only exposed through Track. Update sends
 * the combined vector to the setter. Dispose runs the cleanup action at most once.
 */
using SharpDX;
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Timeliner.Evaluators
{
	[ComVisible(false)]
	public class Vector2TrackEvaluator : ITrackEvaluator, ITrackEvaluator<Vector2>, IDisposable
	{
		private readonly NodeProperty nodeProperty;
		private readonly CompositeTrack mainTrack;
		private readonly FloatBezierTrackEvaluator xTrack;
		private readonly FloatBezierTrackEvaluator yTrack;
		private readonly Action<Vector2> updateAction;
		private Action disposeAction;

		public ITrack Track
		{
			get { return this.mainTrack; }
		}

		public NodeProperty Property
		{
			get { return this.nodeProperty; }
		}

		public Vector2TrackEvaluator(CompositeTrack composite, FloatBezierTrack xTrack, FloatBezierTrack yTrack, NodeProperty nodeProperty, Action<Vector2> setValueAction, Action disposeAction)
		{
			this.nodeProperty = nodeProperty;
			this.mainTrack = composite;
			// The component evaluators have no setter or dispose action and are only sampled
			// through GetValue.
			this.xTrack = new FloatBezierTrackEvaluator(xTrack, nodeProperty, null, null);
			this.yTrack = new FloatBezierTrackEvaluator(yTrack, nodeProperty, null, null);
			updateAction = setValueAction;
			this.disposeAction = disposeAction;
		}

		public void Update(float time)
		{
			// There is no keyframe-count check, so an axis with no keys contributes 0 to the
			// vector that is set.
			if (updateAction != null)
			{
				updateAction(GetValue(time, PlayMode.Once));
			}
		}

		public Vector2 GetValue(float time, PlayMode playMode)
		{
			return new Vector2(this.xTrack.GetValue(time, playMode), this.yTrack.GetValue(time, playMode));
		}

		public void Dispose()
		{
			if (disposeAction != null)
			{
				disposeAction();
				// Clearing the action makes repeated Dispose calls harmless.
				disposeAction = null;
			}
		}
	}
}
