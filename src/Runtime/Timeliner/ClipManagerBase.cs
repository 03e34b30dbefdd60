/*
 * Owns a Timeline and the evaluators of tracks created through TrackFactory. AddTrack keeps the
 * evaluator the factory returns and hands back its track. Lookup and removal find an evaluator by
 * comparing its Track reference with the one given. Removing a track also removes it from every
 * group of the timeline.
 */
using SeldaVik.Runtime;
using SeldaVik.Runtime.Timeliner;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Timeliner
{
	[ComVisible(false)]
	public class ClipManagerBase
	{
		protected List<ITrackEvaluator> evaluators = new List<ITrackEvaluator>();
		private readonly Timeline timeline;

		public Timeline Timeline
		{
			get
			{
				return this.timeline;
			}
		}

		public ClipManagerBase()
		{
			this.timeline = new Timeline();
		}

		public bool CanAdd(Type t)
		{
			return TrackFactory.CanAdd(t);
		}

		public ITrack AddTrack<T>(TrackGroup group, Func<Guid> trackIdFunc, Func<string> nameFunc)
		{
			return AddTrack(group, typeof(T), trackIdFunc, nameFunc);
		}

		public ITrack AddTrack(TrackGroup group, Type dataType, Func<Guid> trackIdFunc, Func<string> nameFunc)
		{
			var evaluator = TrackFactory.AddTrack(group, dataType, trackIdFunc, nameFunc);
			// A null evaluator from the factory means no track was made; the caller gets null and
			// nothing is stored.
			if (evaluator != null)
			{
				evaluators.Add(evaluator);
				return evaluator.Track;
			}
			return null;
		}

		public ITrackEvaluator<T> GetEvaluatorOrNull<T>(ITrack track)
		{
			// Returns null when no evaluator matches, but throws InvalidCastException when one
			// exists for a different value type.
			return (ITrackEvaluator<T>)evaluators.Where(te => te.Track == track).FirstOrDefault();
		}

		public ITrackEvaluator<T> GetEvaluator<T>(ITrack track)
		{
			// First throws InvalidOperationException when no evaluator owns the track.
			return (ITrackEvaluator<T>)evaluators.Where(te => te.Track == track).First();
		}

		public void RemoveTrack(ITrack track)
		{
			var eval = evaluators.Where(te => te.Track == track).FirstOrDefault();
			if (eval != null)
			{
				evaluators.Remove(eval);
			}
			// Runs even when no evaluator was found, so a track is removed from every group either
			// way.
			foreach (var group in timeline.Groups)
			{
				group.RemoveTrack(track);
			}
		}

		public void Invalidate()
		{
			foreach (var group in timeline.Groups)
			{
				foreach (var track in group.Tracks)
				{
					// Marks each track in each group for update; evaluators are not touched.
					track.MarkUpdate();
				}
			}
		}
	}
}
