/*
 * Exposes timeline lookups and sampling as node operations over two sources: the clip manager's
 * timeline and the linear timeline manager's timeline. Groups are found by index or name, tracks
 * within a group by index or name, and GetTrackEvaluator turns a track into a typed evaluator. The
 * SampleClip methods chain these lookups and read a value at a TimeSpan, reporting failure through
 * an out flag instead of throwing.
 */
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Maths;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime.Timeliner;
using SeldaVik.Runtime.Timeliner.Attributes;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SeldaVik.Library.Timeline
{
	[ServiceImporter]
	[ComVisible(false)]
	public class ClipNodes
	{
		private readonly ClipManagerBase clips;
		private readonly TimelineManagerBase linearTimeline;
		/// <summary>
		/// Scratch list reused by SampleClipGroup for the group's tracks of type T; it is cleared
		/// on every call so tracks from an earlier call are never sampled.
		/// </summary>
		private List<ITrack> tempTrackSearch = new List<ITrack>();

		public ClipNodes(ClipManagerBase clips, TimelineManagerBase linearTimeline)
		{
			if (clips is null)
				throw new ArgumentNullException(nameof(clips));
			if (linearTimeline is null)
				throw new ArgumentNullException(nameof(linearTimeline));
			this.clips = clips;
			this.linearTimeline = linearTimeline;
		}

		[Metadata("flt.library.base.groupbyindex", "GroupByIndex", "Clips", SubCategory = "", Author = "jdoe")]
		[Slicewise(false)]
		[Operator(false)]
		public TrackGroup GetGroupByIndex(int index)
		{
			// An empty group list returns null first, so the count passed to the indexer is at
			// least one.
			if (clips.Timeline.Groups.Count == 0)
				return null;
			int calcIndex = Utilities.InfiniteModIndexer(index, clips.Timeline.Groups.Count);
			return clips.Timeline.Groups[calcIndex];
		}

		[Metadata("flt.library.base.groupbyname", "GroupByName", "Clips", SubCategory = "", Author = "jdoe")]
		[Slicewise(false)]
		[Operator(false)]
		public TrackGroup GetGroupByName([Default("")] string name, out bool found)
		{
			var groups = clips.Timeline.Groups;
			// Linear search with exact, case-sensitive string equality; the first match wins, so a
			// duplicate name hides any later group that has it.
			for (int i = 0; i < groups.Count; i++)
			{
				if (groups[i].Name == name)
				{
					found = true;
					return groups[i];
				}
			}
			found = false;
			return null;
		}

		[Metadata("flt.library.base.timeline.groupbyindex", "GroupByIndex", "Timeline", SubCategory = "", Author = "jdoe")]
		[Slicewise(false)]
		[Operator(false)]
		public TrackGroup GetTimelineGroupByIndex(int index)
		{
			// Same as GetGroupByIndex, but it reads the linear timeline's groups.
			if (linearTimeline.Timeline.Groups.Count == 0)
				return null;
			int calcIndex = Utilities.InfiniteModIndexer(index,linearTimeline.Timeline.Groups.Count);
			return linearTimeline.Timeline.Groups[calcIndex];
		}

		[Metadata("flt.library.base.timeline.groupbyname", "GroupByName", "Timeline", SubCategory = "", Author = "jdoe")]
		[Slicewise(false)]
		[Operator(false)]
		public TrackGroup GetTimelineGroupByName([Default("")] string name, out bool found)
		{
			var groups = linearTimeline.Timeline.Groups;
			for (int i = 0; i < groups.Count; i++)
			{
				if (groups[i].Name == name)
				{
					found = true;
					return groups[i];
				}
			}
			found = false;
			return null;
		}

		[Metadata("flt.library.base.trackbyindex", "GetTrackByIndex", "TrackGroup", SubCategory = "", Author = "jdoe")]
		[Slicewise(false)]
		[Operator(false)]

		public ITrack GetTrackByIndex(TrackGroup group, int index)
		{
			if (group is null)
				return null;
			if (group.Tracks.Count == 0)
				return null;
			int calcIndex = Utilities.InfiniteModIndexer(index, group.Tracks.Count);
			return group.Tracks[calcIndex];
		}

		[Metadata("flt.library.base.trackbyname", "GetTrackByName", "TrackGroup", SubCategory = "", Author = "jdoe")]
		[Slicewise(false)]
		[Operator(false)]
		public ITrack GetTrackByName(TrackGroup group, out bool found, string name = "")
		{
			// A null group reports not found instead of throwing.
			if (group is null || group.Tracks.Count == 0)
			{
				found = false;
				return null;
			}
			var tracks = group.Tracks;
			for (int i = 0; i < tracks.Count; i++)
			{
				if (tracks[i].Name == name)
				{
					found = true;
					return tracks[i];
				}
			}
			found = false;
			return null;
		}

		[Metadata("flt.library.base.timeline.getevaluator", "GetEvaluator", "TrackGroup", SubCategory = "", Author = "jdoe")]
		[Slicewise(false)]
		[Operator(false)]
		public ITrackEvaluator<T> GetTrackEvaluator<T>(ITrack track)
		{
			if (track is null)
				return null;
			// The track's data type must equal T exactly, so a float track requested as double
			// yields null rather than a converted evaluator.
			if (track.DataType != typeof(T))
				return null;
			// The clip manager is asked first through its non-failing lookup, and the linear
			// timeline manager only when that lookup gives null. A track known to both is
			// therefore evaluated by the clip manager.
			var eval = clips.GetEvaluatorOrNull<T>(track);
			if (eval != null)
				return eval;
			return linearTimeline.GetEvaluator<T>(track);
		}

		[Metadata("flt.library.base.timeliner.sampleclipindex", "SampleClip", "Timeline", Author = "jdoe", SubCategory = "Index")]
		[Slicewise(false)]
		[Operator(false)]
		public T SampleClip<T>(int groupIndex, int trackIndex, TimeSpan time, PlayMode playMode, out bool valid)
		{
			// Indices resolve against the clip timeline only. A null at any step falls through to
			// valid = false and default(T).
			var group = GetGroupByIndex(groupIndex);
			if (group != null)
			{
				var track = GetTrackByIndex(group, trackIndex);
				if (track != null)
				{
					var eval = this.GetTrackEvaluator<T>(track);
					if (eval != null)
					{
						valid = true;
						// The TimeSpan becomes float seconds, e.g. 1500 ms gives 1.5f.
						return eval.GetValue((float)time.TotalSeconds, playMode);
					}
				}
			}
			valid = false;
			return default;
		}

		[Metadata("flt.library.base.timeliner.sampleclipid", "SampleClip", "Timeline", Author = "jdoe", SubCategory = "Id")]
		[Operator(false)]
		[Slicewise(false)]
		public T SampleClipId<T>([Runtime.Timeliner.Attributes.Clip] Guid clipId, TimeSpan time, PlayMode playMode, out bool valid)
		{
			// The track is found directly by id, with no group or index resolution.
			var track = this.clips.Timeline.FindTrackById(clipId);
			if (track != null)
			{
				var eval = this.GetTrackEvaluator<T>(track);
				if (eval != null)
				{
					valid = true;
					return eval.GetValue((float)time.TotalSeconds, playMode);
				}
			}
			valid = false;
			return default;
		}

		[Metadata("flt.library.base.timeliner.sampleclipgroup", "SampleClipGroup", "Timeline", Author = "jdoe", SubCategory = "Id")]
		[Operator(false)]
		public void SampleClipGroup<T>([ClipGroup] Guid groupId, Spread<TimeSpan> time, PlayMode playMode, ref Spread<T> output, out bool valid)
		{
			var groups = this.clips.Timeline.Groups;
			TrackGroup group = null;
			valid = false;
			for (int i = 0; i < groups.Count; i++)
			{
				if (groups[i].GroupId == groupId)
				{
					group = groups[i];
					break;
				}
			}
			tempTrackSearch.Clear();
			if (group != null)
			{
				// valid is set as soon as the group exists, but it is cleared below if none of its
				// tracks has data type T.
				valid = true;
				for (int i = 0; i < group.Tracks.Count; i++)
				{
					if (group.Tracks[i].DataType == typeof(T))
						tempTrackSearch.Add(group.Tracks[i]);
				}
			}
			if (tempTrackSearch.Count == 0)
			{
				valid = false;
				// With no matching tracks the output is emptied rather than left holding slices
				// from an earlier call.
				output.SliceCount = 0;
				return;
			}
			int count = SpreadUtilities.SpreadMax(time.SliceCount, tempTrackSearch.Count);

			output.SliceCount = count;
			// Tracks are cycled by slice index: with 3 slices and 2 matching tracks, slices 0, 1
			// and 2 read tracks 0, 1 and 0, each at its own slice's time.
			for (int i = 0; i < count; i++)
			{
				// The empty check above keeps the track count nonzero for this modulus.
				var eval = this.GetTrackEvaluator<T>(tempTrackSearch[i % tempTrackSearch.Count]);
				output[i] = eval.GetValue((float)time[i].TotalSeconds, playMode);
			}
		}
	}
}
