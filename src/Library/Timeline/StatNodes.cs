/*
 * Reports the number of tracks in the timeline and the total number of raw keyframes across all of
 * them, counted again on every call.
 */
#region Using Directives

using System;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime.Timeliner;

#endregion Using Directives

namespace SeldaVik.Library.Timeline
{
    /// <summary>
    /// Basic nodes for stats property.
    /// </summary>
    [ServiceImporter]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class StatNodes
    {
        #region Constructor        

        readonly TimelineManagerBase timeline;

        public StatNodes(TimelineManagerBase timeline)
        {
            if (timeline == null)
            {
                throw new ArgumentNullException("timeline");
            }
            this.timeline = timeline;
        }

        #endregion

        [Metadata("flt.library.base.timeliner.stats", "Stats", "Timeline", SubCategory = "", Author = "daldetro")]
        [Operator(false)]
        public void Stats(out int trackCount, out int keyFrameCount)
        {
            // Reads the collection of all tracks at the moment of the call, so later changes show
            // up on the next call.
            var allTracks = timeline.Timeline.AllTracks;
            trackCount = allTracks.Count;
            keyFrameCount = 0; 
            foreach (var track in allTracks){
                // Adds up the raw keyframe counts of every track: tracks holding 3, 0 and 5
                // keyframes give 8.
                keyFrameCount += track.RawKeyFrames.Count;
            }

        }
    }

}
