/*
 * Evaluates a color animation by sampling four float Bezier tracks, one per channel, at the same
 * time and play mode, and combines the results into a Color4. The composite track is only returned
 * through Track. Update samples once and passes the combined color to the single setter. Dispose
 * runs the caller's cleanup action at most once.
 */
using SharpDX;
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Timeliner.Evaluators
{
	[ComVisible(false)]
	public class Color4TrackEvaluator : ITrackEvaluator, ITrackEvaluator<Color4>, IDisposable
	{
		private readonly NodeProperty nodeProperty;
		private readonly CompositeTrack mainTrack;
		private readonly FloatBezierTrackEvaluator redTrack;
		private readonly FloatBezierTrackEvaluator greenTrack;
		private readonly FloatBezierTrackEvaluator blueTrack;
		private readonly FloatBezierTrackEvaluator alphaTrack;

		private readonly Action<Color4> updateAction;
		private Action disposeAction;

		public ITrack Track
		{
			get { return this.mainTrack; }
		}

		public NodeProperty Property
		{
			get { return this.nodeProperty; }
		}

		public Color4TrackEvaluator(CompositeTrack composite, FloatBezierTrack redTrack, FloatBezierTrack greenTrack, FloatBezierTrack blueTrack, FloatBezierTrack alphaTrack, NodeProperty nodeProperty, Action<Color4> setValueAction, Action disposeAction)
		{
			this.nodeProperty = nodeProperty;
			this.mainTrack = composite;
			// The channel evaluators get no setter or dispose action. They are only sampled here,
			// so disposing this object never reaches them.
			this.redTrack = new FloatBezierTrackEvaluator(redTrack, nodeProperty, null, null);
			this.greenTrack = new FloatBezierTrackEvaluator(greenTrack, nodeProperty, null, null);
			this.blueTrack = new FloatBezierTrackEvaluator(blueTrack, nodeProperty, null, null);
			this.alphaTrack = new FloatBezierTrackEvaluator(alphaTrack, nodeProperty, null, null);

			updateAction = setValueAction;
			this.disposeAction = disposeAction;
		}

		public void Update(float time)
		{
			// There is no empty-track check here, unlike the float evaluator. A channel without
			// keyframes samples as 0, so Update still sets a color.
			if (updateAction != null)
			{
				updateAction(GetValue(time, PlayMode.Once));
			}
		}

		public Color4 GetValue(float time, PlayMode playMode)
		{
			// The arguments go in red, green, blue, alpha order, which matches the Color4
			// constructor parameter order.
			return new Color4(
				this.redTrack.GetValue(time, playMode),
				this.greenTrack.GetValue(time, playMode),
				this.blueTrack.GetValue(time, playMode),
				this.alphaTrack.GetValue(time, playMode)
			);
		}

		public void Dispose()
		{
			if (disposeAction != null)
			{
				disposeAction();
				// Clearing the action after running it makes a second Dispose do nothing.
				disposeAction = null;
			}
		}
	}
}
