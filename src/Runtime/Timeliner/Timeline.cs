/*
 * Holds the timeline's tree of track groups, its rulers, its length and its tempo. Top-level
 * groups sit in a list, and each group's Children nest further groups. AllTracks and AllGroups
 * flatten that tree, while the counting, removal and reordering members work on top-level groups
 * only. Rulers are re-sorted by time after each add or remove, so lookups by position can rely on
 * their order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Timeliner
{
    [ComVisible(false)]
    public class Timeline
    {
        private List<TrackGroup> groups = new List<TrackGroup>();
  

        public IReadOnlyList<TrackGroup> Groups => groups;
        /// <summary>
        /// The list is built fresh on each read by a post-order walk, so a group's nested children
        /// add their tracks before the group's own tracks.
        /// </summary>
        public IReadOnlyList<ITrack> AllTracks
        {

            get
            {
                List<ITrack> tracks = new List<ITrack>();
                for (int i = 0; i < this.groups.Count; i++)
                    AppendTrack(groups[i], tracks);
                return tracks;
            }
        }

        /// <summary>
        /// This is also post-order: for a root A with a child B, the result is [B, A].
        /// </summary>
        public IReadOnlyList<TrackGroup> AllGroups
        {
            get
            {
                List<TrackGroup> groups = new List<TrackGroup>();
                for (int i = 0; i < this.groups.Count; i++)
                    AppendGroup(this.groups[i], groups);
                return groups;
            }
        }

        private void AppendTrack(TrackGroup group, List<ITrack> tracks)
        {
            int count = group.Children.Count;
            for (int index = 0; index < count; ++index)
                AppendTrack(group.Children[index], tracks);
            tracks.AddRange( group.Tracks );
        }

        private void AppendGroup(TrackGroup group, List<TrackGroup> groups)
        {
            int count = group.Children.Count;
            for (int index = 0; index < count; ++index)
                AppendGroup(group.Children[index], groups);
            groups.Add(group);
        }

        private float maxtime;
        private List<Ruler> rulers = new List<Ruler>();

        public IReadOnlyList<Ruler> Rulers => rulers;

        public Timeline()
        {
            this.maxtime = 600f;
            BPM = 124;
        }

        public void Clear()
        {
            this.groups.Clear();
            this.rulers.Clear();
        }

        /// <summary>
        /// Sums the keyframes of tracks in top-level groups only; tracks in nested child groups are
        /// not counted.
        /// </summary>
        public int TotalKeyFrameCount
        {
            get
            {
                var c = 0;
                foreach (var g in groups)
                foreach (var ch in g.Tracks)
                    c += ch.RawKeyFrames.Count;
                return c;
            }
        }
        /// <summary>
        /// Looks for a group with that ID, if it doesn't exist, will create one.
        /// </summary>
        public TrackGroup AddGroup(Func<Guid> groupIdFunc, Func<string> name)
        {
            // Only top-level groups are searched, and groupIdFunc is invoked once for each group
            // compared.
            foreach (var g in groups) if (g.GroupId == groupIdFunc()) return g;
            TrackGroup group = new TrackGroup(groupIdFunc, name);
            this.groups.Add(group);
            return group;
        }

        /// <summary>
        /// Walks a path of hierarchy items from the root, finding or creating a group at each level
        /// among the previous level's children, and returns the group for the last item. For items
        /// [A, B], A is looked up among the top-level groups and B among A's children. An empty
        /// array returns null.
        /// </summary>
        public TrackGroup AddGroup(HierarchyItem[] hierarchyItems)
        {
            List<TrackGroup> r = groups;

            TrackGroup lastg = null;

            for (int i = 0; i < hierarchyItems.Length; ++i)
            {
                var h = hierarchyItems[i];
                
                TrackGroup g = null;

                // There is no break, so if several groups share the id, the last one wins.
                foreach (var _g in r) if (h.UniqueId == _g.GroupId) g = _g;

                if (g == null)
                {
                    // Captures the id as read now, so later changes to the item's UniqueId do not
                    // change the group's id.
                    var cache = h.UniqueId;
                    g = new TrackGroup(()=> cache,h.NameGetter);
                    r.Add(g);
                }

                if (i == hierarchyItems.Length - 1) lastg = g;

                r = g.Children;
            }

            return lastg;
        }



        /// <summary>
        /// Removes the range from every track in the top-level groups; tracks in child groups are
        /// left untouched.
        /// </summary>
        public void RemoveTrackRange(KeyframeGroup r)
        {
            for (var i = 0; i < groups.Count; i++)
            {
                var group = groups[i];
                for (var index = 0; index < group.Tracks.Count; index++)
                {
                    ITrack track = group.Tracks[index];
                    track.RemoveRange(r);
                }
            }
        }

        public void AddRuler(Ruler r)
        {
            rulers.Add(r);
            InvalidateRuler();
        }

        public void RemoveRuler(Ruler r)
        {
            rulers.Remove(r);
            InvalidateRuler();
        }

        /// <summary>
        /// Swaps a top-level group with its neighbour: for [A, B, C], moving B down gives [A, C,
        /// B]. A group that is not found, or a move past either end, does nothing.
        /// </summary>
        public void MoveGroup(TrackGroup group, bool down)
        {
            int index = this.groups.IndexOf(group);
            if (index == -1) return;
            int num = down ? index + 1 : index - 1;
            if (num <= -1 || num >= this.groups.Count) return;
            TrackGroup trackGroup = this.groups[num];
            this.groups[num] = this.groups[index];
            this.groups[index] = trackGroup;
        }


        /// <summary>
        /// Rulers must stay sorted by time, because FindPreviousRuler scans them by index.
        /// </summary>
        public void InvalidateRuler()
        {
            rulers.Sort(new RulerComparer());
        }


        public float MaxTime { get { return maxtime; } set { maxtime = value; } }
        public int BPM { get; set; }
    }
}
