/*
 * Helpers that walk a track group tree: toggling collapse, gathering every track that has
 * keyframes, and computing the time span those tracks cover. Collection visits the child groups
 * depth first, before a group's own tracks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using SharpDX;

namespace SeldaVik.Runtime.Timeliner
{
    [ComVisible(false)]
    public static class TrackGroupExtensionMethods
    {
        public static void ToggleCollapse(this ITrackGroup trackGroup)
        {
            trackGroup.IsCollapsed = !trackGroup.IsCollapsed;
        }

        /// <summary>
        /// The caller supplies the list so it can be reused across calls. It is cleared first and
        /// is left holding the non-empty tracks. With no such tracks, the result is zero and the
        /// method returns false. Tracks spanning 2 to 5 and 0 to 3 give (0, 5).
        /// </summary>
        public static bool TryGetTimeRange(this ITrackGroup trackGroup, List<ITrack> collector, out Vector2 result)
        {
            collector.Clear();
            CollectNonEmptyTracks(trackGroup, collector);

            if (collector.Count == 0)
            {
                result = Vector2.Zero;
                return false;
            }

            result.X = collector[0].MinTime();
            result.Y = collector[0].MaxTime();

            for (int i = 1; i < collector.Count; i++)
            {
                result.X = Math.Min(result.X, collector[i].MinTime());
                result.Y = Math.Max(result.Y, collector[i].MaxTime());
            }

            return true;
        }

        private static void CollectNonEmptyTracks(this ITrackGroup trackGroup, List<ITrack> result)
        {
            for (int i = 0; i < trackGroup.Children.Count; i++)
            {
                CollectNonEmptyTracks(trackGroup.Children[i], result);
            }

            for (int i = 0; i < trackGroup.Tracks.Count; i++)
            {
                // Tracks without raw keyframes have no time range and are skipped.
                if (trackGroup.Tracks[i].RawKeyFrames.Count > 0)
                {
                    result.Add(trackGroup.Tracks[i]);
                }
            }
        }

        /// <summary>
        /// Collects all non-empty tracks from a track group including its children.
        /// </summary>
        /// <param name="trackGroup">the group to collect the tracks from</param>
        /// <returns>all the non-empty tracks</returns>
        public static List<ITrack> GetAllNonEmptyTracks(this ITrackGroup trackGroup)
        {
            var result = new List<ITrack>();
            CollectNonEmptyTracks(trackGroup, result);
            return result;
        }

    }
}
