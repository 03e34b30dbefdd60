/*
 * Adds a keyframe at time t to a timeline track, picking the insert call from the track's runtime
 * type or its declared DataType. A null value keys the value the track already has at t, through
 * GetLastKeyFrameValue(t), so a caller can hold the current value at a new time. Scalar tracks
 * return the created keyframe. Vector2, Vector3 and Color4 tracks are composites: each float
 * sub-track gets its own key, and those calls return null.
 */
using System.Runtime.InteropServices;
using SharpDX;

namespace SeldaVik.Runtime.Timeliner
{
    [ComVisible(false)]
    public class KeyFrameBuilder
    {
        /// <summary>
        /// The value must box exactly the track's type, because the unboxing casts throw
        /// InvalidCastException otherwise; a boxed double on a float track, for example, throws.
        /// </summary>
        public Keyframe AddKeyFrame(ITrack track, float t, object value)
        {
            // This is tested by class rather than by DataType, and before the other checks, so any
            // FloatBezierTrack is handled here.
            if (track is FloatBezierTrack)
            {
                var b = (FloatBezierTrack)track;
                return  b.AddKeyFrame(t,  value != null ? (float)value : b.GetLastKeyFrameValue(t));
            }

            if (track.DataType == typeof(bool))
            {
                var b = (StepTrack<bool>)track; 
                return b.AddKeyFrame(t, value != null ? (bool)value : b.GetLastKeyFrameValue(t));
            }

            if (track.DataType == typeof(string))
            {
                var b = (StepTrack<string>)track;
                return b.AddKeyFrame(t, value != null ? (string)value : b.GetLastKeyFrameValue(t));
            }

            if (track.DataType == typeof(int))
            {
                var b = (StepTrack<int>)track;
                return b.AddKeyFrame(t, value != null ? (int)value : b.GetLastKeyFrameValue(t))  ;
            }

            // Sub-tracks are read by position: indices 0, 1 and 2 map to X, Y and Z, or 0 to 3 map
            // to Red, Green, Blue and Alpha, so the composite must hold them in that order.
            if (track.DataType == typeof(Vector2))
            {
                var compositeTrack = (CompositeTrack)track;
                var x = (FloatBezierTrack)compositeTrack.Tracks[0];
                var y = (FloatBezierTrack)compositeTrack.Tracks[1];
                x.AddKeyFrame(t,  value != null ? ((Vector2)value).X : x.GetLastKeyFrameValue(t));
                y.AddKeyFrame(t,  value != null ? ((Vector2)value).Y : y.GetLastKeyFrameValue(t));
            }

            if (track.DataType == typeof(Vector3))
            {
                var compositeTrack = (CompositeTrack)track;
                var x = (FloatBezierTrack)compositeTrack.Tracks[0];
                var y = (FloatBezierTrack)compositeTrack.Tracks[1];
                var z = (FloatBezierTrack)compositeTrack.Tracks[2];
                x.AddKeyFrame(t,  value != null ? ((Vector3)value).X : x.GetLastKeyFrameValue(t));
                y.AddKeyFrame(t,  value != null ? ((Vector3)value).Y : y.GetLastKeyFrameValue(t));
                z.AddKeyFrame(t,  value != null ? ((Vector3)value).Z : z.GetLastKeyFrameValue(t));
            }

            if (track.DataType == typeof(Color4))
            {
                var compositeTrack = (CompositeTrack)track;
                var r = (FloatBezierTrack)compositeTrack.Tracks[0];
                var g = (FloatBezierTrack)compositeTrack.Tracks[1];
                var b = (FloatBezierTrack)compositeTrack.Tracks[2];
                var a = (FloatBezierTrack)compositeTrack.Tracks[3];
                r.AddKeyFrame(t,  value != null ? ((Color4)value).Red : r.GetLastKeyFrameValue(t));
                g.AddKeyFrame(t,  value != null ? ((Color4)value).Green : g.GetLastKeyFrameValue(t));
                b.AddKeyFrame(t,  value != null ? ((Color4)value).Blue : b.GetLastKeyFrameValue(t));
                a.AddKeyFrame(t,  value != null ? ((Color4)value).Alpha : a.GetLastKeyFrameValue(t));
            }

            // This is reached after any composite branch and for unmatched types, so null does not
            // mean that nothing was added.
            return null;
        }
    }
}
