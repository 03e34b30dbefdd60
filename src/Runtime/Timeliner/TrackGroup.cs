/*
 * Holds an ordered list of tracks and a list of child groups that together form the timeline tree.
 * Adding, removing and reordering tracks raise events only when the list actually changes, and
 * collapsing raises an event only on a real toggle. The id and the name are read through delegates
 * on each access, so they can follow external state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using SeldaVik.Core.Collections;

namespace SeldaVik.Runtime.Timeliner
{
    [ComVisible(false)]
    public class TrackGroup : ITrackGroup
    {
        public event EventHandler CollapsedChanged;
        public event EventHandler TrackMoved;
        public event EventHandler TrackAdded;
        public event EventHandler TrackRemoved;

        private readonly Func<Guid> groupIdFunc;

        public Guid GroupId => this.groupIdFunc();

        private Func<string> name;
        private bool iscollapsed;
        /// <summary>
        /// Children exposes this list itself, so callers can add to or remove from it directly.
        /// </summary>
        private List<TrackGroup> childGroups = new List<TrackGroup>();
        private List<ITrack> tracks = new List<ITrack>();
        
        public TrackGroup(Func<Guid> groupIdFunc, Func<string> name)
        {
            this.groupIdFunc = groupIdFunc;
            this.name = name;
        }

        public List<TrackGroup> Children => childGroups;

        public IReadOnlyList<ITrack> Tracks => this.tracks;

        /// <summary>
        /// Unlike AddTrack, this has no duplicate check and raises no event.
        /// </summary>
        public void AddChildGroup(TrackGroup childGroup)
        {
            this.childGroups.Add(childGroup);
        }

        public void AddTrack(ITrack track)
        {
            // A track that is already present is ignored, and no event fires for it.
            if (!tracks.Contains(track))
            {
                tracks.Add(track);
                TrackAdded?.Invoke(this, EventArgs.Empty);
            }
        }

        public void MoveTrackUp(ITrack track)
        {
            // The event fires only when the swap helper reports that a move happened.
            if (tracks.TrySwapWithPrevious(track)) 
                TrackMoved?.Invoke(this, EventArgs.Empty);
        }

        public void MoveTrackDown(ITrack track)
        {
            if (tracks.TrySwapWithNext(track))
                    TrackMoved?.Invoke(this, EventArgs.Empty);
        }

        public void MoveTrack(ITrack track, bool down)
        {
            if (down)
                this.MoveTrackDown(track);
            else
                this.MoveTrackUp(track);
        }

        public void RemoveTrack(ITrack track)
        {
            if (tracks.Contains(track))
            {
                tracks.Remove(track);
                TrackRemoved?.Invoke(this, EventArgs.Empty);
            }
        }

        public void ResetName(Func<string> name)
        {
            this.name = name;
        }

        public string Name
        {
            get => name();
            // Setting a name swaps in a delegate that returns a constant, which replaces any
            // dynamic name.
            set => this.ResetName(() => value);
        }

        public bool IsCollapsed
        {
            get => iscollapsed;
            set
            {
                if (iscollapsed != value)
                {
                    iscollapsed = value;
                    CollapsedChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }
    }
}
