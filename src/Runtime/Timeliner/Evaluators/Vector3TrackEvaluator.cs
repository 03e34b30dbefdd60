/*
 * Evaluates a three-component vector animation by sampling float Bezier tracks for X, Y and Z at
 * the same time and play mode. The composite track is kept only for the Track property. Update
 * builds the vector once and passes it to the setter. Dispose runs the caller's cleanup action at
 * most once.
 */
using SharpDX;
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Timeliner.Evaluators
{
	[ComVisible(false)]
	public class Vector3TrackEvaluator : ITrackEvaluator, ITrackEvaluator<Vector3>, IDisposable
	{
		private readonly NodeProperty nodeProperty;
		private readonly CompositeTrack mainTrack;
		private readonly FloatBezierTrackEvaluator xTrack;
		private readonly FloatBezierTrackEvaluator yTrack;
		private readonly FloatBezierTrackEvaluator zTrack;

		private readonly Action<Vector3> updateAction;
		private Action disposeAction;

		public ITrack Track
		{
			get { return this.mainTrack; }
		}

		public NodeProperty Property
		{
			get { return this.nodeProperty; }
		}

		public Vector3TrackEvaluator(CompositeTrack composite, FloatBezierTrack xTrack, FloatBezierTrack yTrack, FloatBezierTrack zTrack, NodeProperty nodeProperty, Action<Vector3> setValueAction, Action disposeAction)
		{
			this.nodeProperty = nodeProperty;
			this.mainTrack = composite;
			// The per-axis evaluators get null setter and dispose actions. They serve only as
			// samplers, and this object's Dispose does not touch them.
			this.xTrack = new FloatBezierTrackEvaluator(xTrack, nodeProperty, null, null);
			this.yTrack = new FloatBezierTrackEvaluator(yTrack, nodeProperty, null, null);
			this.zTrack = new FloatBezierTrackEvaluator(zTrack, nodeProperty, null, null);

			updateAction = setValueAction;
			this.disposeAction = disposeAction;
		}

		public void Update(float time)
		{
			// An axis whose track is empty samples as 0, and the vector is still set.
			if (updateAction != null)
			{
				updateAction(GetValue(time, PlayMode.Once));
			}
		}

		public Vector3 GetValue(float time, PlayMode playMode)
		{
			// The axes are sampled in X, Y, Z order to match the Vector3 constructor.
			return new Vector3(
				this.xTrack.GetValue(time, playMode),
				this.yTrack.GetValue(time, playMode),
				this.zTrack.GetValue(time, playMode));
		}

		public void Dispose()
		{
			if (disposeAction != null)
			{
				disposeAction();
				// Clearing the action after the first call makes later Dispose calls do nothing.
				disposeAction = null;
			}
		}
	}
}
