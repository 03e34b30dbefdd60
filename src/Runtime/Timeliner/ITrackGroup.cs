/*
 * Groups tracks under a name with a collapsed state, nested child groups and an event raised when
 * the collapsed state changes.
 */
using System;
using System.Collections.Generic;

namespace SeldaVik.Runtime.Timeliner
{
    public interface ITrackGroup
    {
        string Name { get; }
        bool IsCollapsed { get; set; }
        IReadOnlyList<ITrack> Tracks { get; }
        /// <summary>
        /// Unlike Tracks, Children is a mutable List, so callers can add or remove child groups
        /// directly.
        /// </summary>
        List<TrackGroup> Children { get; }


        event EventHandler CollapsedChanged;
    }
}
