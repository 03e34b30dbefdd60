/*
 * Extension helpers that move a timeline player between rulers, add and look up rulers, and find
 * tracks and groups by name or id. Track and group lookups scan only top-level groups. The ruler
 * lookups rely on Timeline keeping Rulers sorted by time.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Timeliner
{
    /// <summary>
    /// Extensions on timeline components. player, groups, rulers, tracks...
    /// </summary>
    [ComVisible(false)]
    public static class TimelineExtensionMethods
    {
        /// <summary>
        /// Only rulers strictly after the current time qualify, so the closest is the earliest of
        /// them. At 5 s with rulers at 2, 7 and 9, it seeks to 7; with no later ruler, it stays
        /// put.
        /// </summary>
        public static void SeekToNextRuler(this Runtime.Timeliner.TimelineManagerBase timeline)
        {
            double time = timeline.Player.CurrentTime.TotalSeconds;

            var nextb = timeline.Timeline.Rulers.Where(r => r.Time > time).ToArray();
            if (nextb.Length != 0)
            {
                float distance = float.MaxValue;
                float bestTime = 0;
                foreach (var cand in nextb)
                {
                    float dist = (float)Math.Abs(cand.Time - time);
                    if (dist < distance)
                    {
                        distance = dist;
                        bestTime = cand.Time;
                    }
                }
                timeline.Player.Seek(bestTime);
            }
        }

        public static void SeekToPreviousRuler(this Runtime.Timeliner.TimelineManagerBase timeline, float epsilon = 0f)
        {
            // Epsilon moves the cutoff earlier, so a ruler just behind the playhead is skipped. At
            // 7.05 with epsilon 0.1, the cutoff is 6.95, so rulers at 2 and 7 lead to 2 rather
            // than 7.
            double time = timeline.Player.CurrentTime.TotalSeconds - epsilon;
            var nextb = timeline.Timeline.Rulers.Where(r => r.Time < time).ToArray();

            // When no ruler lies before the cutoff, the else branch seeks to 0.
            if (nextb.Length != 0)
            {
                if (time < nextb[0].Time)
                {
                    timeline.Player.DirectSeek(0f);
                    return;
                }
                float distance = float.MaxValue;
                float bestTime = 0;
                foreach (var cand in nextb)
                {
                    float dist = (float)Math.Abs(cand.Time - time);
                    if (dist < distance)
                    {
                        distance = dist;
                        bestTime = cand.Time;
                    }
                }
                timeline.Player.DirectSeek(bestTime);
            }
            else
                timeline.Player.DirectSeek(0f);

        }

        public static Ruler  AddRuler(this Timeline timeline, float time)
        {
            var r = new Ruler(time);
            timeline.AddRuler(r);
            return r;
        }

        /// <summary>
        /// Returns the ruler strictly before time. With rulers at 2, 7 and 9: time 7 gives 2, time
        /// 8 gives 7, time 10 gives 9, and time 2 or an empty ruler list gives null.
        /// </summary>
        public static Ruler FindPreviousRuler(this Timeline timeline, float time)
        {

         

            if (timeline.Rulers.Count == 0) return null;

            if (time <= timeline.Rulers[0].Time)
                return null;

            for (int i = 1; i < timeline.Rulers.Count; i++)
            {
                if (time <= timeline.Rulers[i].Time)
                {
                    return timeline.Rulers[i - 1];
                }
            }
            return timeline.Rulers.Last();
        }


        /// <summary>
        /// Returns the first track whose group and track names both match, searching top-level
        /// groups only.
        /// </summary>
        public static ITrack FindTrack(this Timeline timeline, string groupname, string trackname)
        {
            foreach (var g in timeline.Groups)
                if (g.Name == groupname)
                    foreach (var t in g.Tracks)
                        if (t.Name == trackname)
                            return t;


            return null;
        }

        public static ITrack FindTrackById(this Timeline timeline, Guid uid)
        {
            foreach (var g in timeline.Groups)
                foreach (var t in g.Tracks)
                    if (t.TrackId == uid)
                        return t;

            return null;
        }




        /// <summary>
        /// Each pair is (track id as text, "group-track" name); for example, group Lights with
        /// track Dim gives "Lights-Dim". Tracks in nested groups are left out.
        /// </summary>
        public static Tuple<string, string>[] GetTracksIdToNameMapping(this Timeline timeline)
        {
            return timeline.Groups.SelectMany(c => c.Tracks.Select(t => new Tuple<string, string>($"{t.TrackId}", $"{c.Name}-{t.Name}"))).ToArray();
        }
        public static Tuple<string, string>[] GetGroupsIdToNameMapping(this Timeline timeline)
        {
            return timeline.Groups.Select(t => new Tuple<string, string>($"{t.GroupId}", $"{t.Name}")).ToArray();
        }
    }
}
