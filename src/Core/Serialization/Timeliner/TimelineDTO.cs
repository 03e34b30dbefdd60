/*
 * Plain data classes with only auto-properties, mirroring the saved timeline JSON that
 * TimelineLoader deserializes and walks. A composite track holds its own track list, so the shape
 * nests to any depth.
 */
using System;

namespace SeldaVik.Core.Serialization.Timeliner
{
    /// <summary>
    /// The saved timeline: its tracks, the clip groups and the ruler times.
    /// </summary>
    public class TimelineDTO
    {
        public TrackListDTO TrackList { get; set; }
        public TrackGroupDTO[] Groups { get; set; }
        /// <summary>
        /// Each value is added as a ruler on load; a null array adds none.
        /// </summary>
        public float[] Rulers { get; set; }
    }

    public class TrackGroupDTO
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public bool IsCollapsed { get; set; }
    }

    /// <summary>
    /// The tracks of one level, by kind.
    /// </summary>
    public class TrackListDTO
    {
        /// <summary>
        /// The loader reads Length on all three arrays without null checks, so each must be
        /// present, even if empty.
        /// </summary>
        public FloatBezierTrackDTO[] BezierTracks { get; set; }
        public StepTrackDTO[] StepTracks { get; set; }
        public CompositeTrackDTO[] CompositeTracks { get; set; }
    }

    /// <summary>
    /// What every track saves: the node and parameter it animates (or, for a clip, its id and
    /// group) and how it shows.
    /// </summary>
    public class TrackCommonDataDTO
    {
        public Guid PatchId { get; set; }
        /// <summary>
        /// For a clip this value becomes the clip's id.
        /// </summary>
        public Guid NodeId { get; set; }
        public string ParameterName { get; set; }
        public string Name { get; set; }
        public bool ShowDetails { get; set; }
        /// <summary>
        /// Values under 10 load as 10.
        /// </summary>
        public int DetailsHeight { get; set; }
        public bool Looped { get; set; }
    }

    public class KeyframeCommonDataDTO
    {
        public float Time { get; set; }
    }

    public class StepKeyframeDTO
    {
        public KeyframeCommonDataDTO CommonData { get; set; }
        /// <summary>
        /// Stored as text; int tracks parse it, and bool tracks are true only for "1".
        /// </summary>
        public string Value { get; set; }
    }

    public class FloatBezierKeyframeDTO
    {
        public KeyframeCommonDataDTO CommonData { get; set; }
        public float Value { get; set; }
        /// <summary>
        /// Above zero, the left and right times and handles are offsets subtracted from the
        /// keyframe; otherwise they are absolute knot positions.
        /// </summary>
        public float LeftTime { get; set; }
        public float LeftHandle { get; set; }
        public float RightTime { get; set; }
        public float RightHandle { get; set; }
        public bool NoInterpolation { get; set; }
    }

    public class StepTrackDTO
    {
        public TrackCommonDataDTO CommonData { get; set; }
        /// <summary>
        /// Only "string", "int" and "bool" are loaded.
        /// </summary>
        public string TypeName { get; set; }
        public StepKeyframeDTO[] Keyframes { get; set; }
    }

    public class FloatBezierTrackDTO
    {
        public TrackCommonDataDTO CommonData { get; set; }
        public float SmoothAmount { get; set; }
        public FloatBezierKeyframeDTO[] Keyframes { get; set; }
    }

    public class CompositeTrackDTO
    {
        public TrackCommonDataDTO CommonData { get; set; }
        /// <summary>
        /// For clips, "vector2", "vector3" and "color4" pick the data type.
        /// </summary>
        public string TypeName { get; set; }
        public bool IsCollapsed { get; set; }
        public TrackListDTO TrackList { get; set; }
    }
}
