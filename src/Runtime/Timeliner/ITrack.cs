/*
 * Describes one animation track: a name, a value type, track and group ids, a parameter name, raw
 * keyframes and keyframe groups (ranges). Keyframes are added in batches through a params array
 * and removed one by one, and KeyFrameAdded, KeyFrameRemoved and KeyFramesChanged let views follow
 * those edits. MarkUpdate and Invalidate let callers flag changes, and Looped, Details and
 * DetailsRange carry display and playback settings.
 */
using System;
using System.Collections.Generic;

namespace SeldaVik.Runtime.Timeliner
{
    public interface ITrack
    {
        string Name { get; set; }
        IReadOnlyList<Keyframe> RawKeyFrames { get; }
        IReadOnlyList<KeyframeGroup> Ranges { get; }

        event EventHandler<Keyframe> KeyFrameAdded;
        event EventHandler<Keyframe> KeyFrameRemoved;
        event EventHandler KeyFramesChanged;

        void MarkUpdate();
        void Invalidate();

        Type DataType { get; }
        Guid TrackId { get; }
        Guid GroupId { get; }
        string ParameterName { get; }
        
        void RemoveKeyFrame(Keyframe keyframe);
        void AddKeyFrames(params Keyframe[] keyframes);
        void AddRange(KeyframeGroup range);
        void RemoveRange(KeyframeGroup range);
        /// <summary>
        /// The name comes from a callback rather than a fixed string, so the implementation can
        /// compute it when it needs it.
        /// </summary>
        void ResetName(Func<string> name);
        bool Looped{ get;set;}
        TrackDetails Details { get; }
        SharpDX.Vector2 DetailsRange {get;set;}
    }
}
