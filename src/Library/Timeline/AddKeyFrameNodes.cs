/*
 * Writes a batch of keyframes into the first track of a spread when that track is a step track of
 * the value type. It pairs time and value slices into keyframes, optionally clears the track
 * first, and then invalidates the timeline manager. Any other track type leaves the method without
 * doing anything.
 */
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime.Timeliner;

namespace SeldaVik.Library.Timeline
{
	[ServiceImporter]
	[System.Runtime.InteropServices.ComVisible(false)]
	public class AddKeyFrameNodes
	{
		private readonly TimelineManagerBase timeline;

		public AddKeyFrameNodes(TimelineManagerBase timeline)
		{
			this.timeline = timeline;
		}

		/// <summary>
		/// Set keyframes at given time.
		/// </summary>
		[Metadata("flt.library.base.timeliner.setkeyframes", "SetKeyFrames", "Timeline", SubCategory = "", Author = "daldetro")]
		[Operator(true)]
		[FlowControl("Apply", true)]

		public void SetKeyFrames<T>(Spread<ITrack> track, Spread<float> time, Spread<T> value, Spread<bool> append)
		{
			// Only the first track slice is used; an empty spread or a null first track does
			// nothing.
			if (track.SliceCount > 0 && track[0] != null)
			{
				var maxSize = SpreadUtilities.SpreadMax(time, value);

				var tr = track[0];

				// A track that is not a StepTrack<T> for exactly this T is skipped silently.
				if (tr is StepTrack<T>)
				{
					var t = (StepTrack<T>)tr;
					// Only the first append slice is read. When it is false, the existing keys are
					// removed, so the track ends up holding just the new batch.
					if (!append[0])
						t.Clear();

					var keys = new Keyframe<T>[maxSize];
					for (int i = 0; i < maxSize; i++)
					{
						keys[i] = new Keyframe<T>(time[i], value[i]);
					}

					t.AddKeyFrames(keys);
					// The timeline is invalidated only after the keys have actually been added.
					timeline.Invalidate();
				}
			}
		}
	}
}
