/*
 * Animates a single float value along a cubic Bezier curve whose keyframes carry handles stored
 * relative to the key. Adding a keyframe inside the existing span splits the curve at that time,
 * while adding one outside the span links the new key to the nearest end with linear easing.
 * Smoothing recomputes handles through Smoothers.SmoothFloat from each key's neighbours, either
 * for one key or for all of them. Each smoothing pass is bracketed by SuspendUpdate and
 * ResumeUpdate and ends with a single change event.
 */
using System.Linq;
using System.Runtime.InteropServices;
using SeldaVik.Core.Collections;
using SharpDX;

namespace SeldaVik.Runtime.Timeliner
{
     [ComVisible(false)]
    public class FloatBezierTrack : TrackBase<FloatBezierKeyframe>, ISmoothable
    {
        /// <summary>
        /// Optional tint for the track. The factory sets it for the red, green and blue channels of
        /// a color.
        /// </summary>
        public Color4? ChannelColor;

        public float SmoothAmount { get; set; }

        public override System.Type DataType => typeof (float);

        public FloatBezierTrack(
            System.Func<System.Guid> groupId, 
            System.Func<System.Guid> trackId, 
            string pname, 
            System.Func<string> name)
            : base(groupId, trackId, pname, name)
        {
            // Default smoothing strength. Each Smooth call overwrites it with its scale.
            SmoothAmount = 0.1f;
        }


        public FloatBezierKeyframe AddKeyFrame(float time, float value)
        {
            // An empty track gets a key with flat handles one unit to each side.
            if (KeyFrames.Count == 0)
            {
                var newKey = new FloatBezierKeyframe(time, value, new FloatBezierKnot(-1, 0), new FloatBezierKnot(1, 0));
                AddKeyFrames(newKey);
                return newKey;
            }
            else if (time <= this.MinTime())
            {
                // The new time is at or before every existing key. The former first key therefore
                // eases in linearly from the new key, and the new key eases out toward it.
                var first = this.KeyFrames.First();
                var newKey = new FloatBezierKeyframe(time, value, new FloatBezierKnot(-1, 0), new FloatBezierKnot(1, 0));
                first.EaseInLinear(newKey);
                newKey.EaseOutLinear(first);
                AddKeyFrames(newKey);
                return newKey;
            }
            else if (time >= this.MaxTime())
            {
                // Mirror case for a time at or after the last key.
                var last = this.KeyFrames.Last();
                var newKey = new FloatBezierKeyframe(time, value, new FloatBezierKnot(-1, 0), new FloatBezierKnot(1, 0));
                last.EaseOutLinear(newKey);
                newKey.EaseInLinear(last);
                AddKeyFrames(newKey);
                return newKey;
            }

            // Here the time lies strictly between the first and last keys. The loop therefore
            // finds a key at or after it with index at least 1, and the key before that one is the
            // left end of the segment to split.
            var keyFrameLeft = 0;
            for (var i = 0; i < KeyFrames.Count; i++)
            {
                if (time <= KeyFrames[i].Time)
                {
                    keyFrameLeft = i - 1;
                    break;
                }
            }

            /* Interpolate between two given KeyFrames */
            var leftKeyFrame = KeyFrames[keyFrameLeft];
            var rightKeyFrame = KeyFrames[keyFrameLeft + 1];
            var p0 = leftKeyFrame.Vector;
            // Handles are stored relative to their key, so each control point is the key position
            // plus its handle.
            var p1 = p0 + (Vector2) leftKeyFrame.RightHandle;
            var p3 = rightKeyFrame.Vector;
            var p2 = p3 + (Vector2) rightKeyFrame.LeftHandle;

            /* Pivot on cubic bezier decasteljau */
            var factor = rightKeyFrame.Time - leftKeyFrame.Time;
            // The curve parameter is the time's fraction of the segment. With the left key at 0,
            // the right key at 10 and a time of 2.5, a is 0.25.
            var a = time;

            a -= leftKeyFrame.Time;
            a /= factor;

            // De Casteljau subdivision at a works in three levels. The first gives the neighbours'
            // new inner handles, the second gives the new key's handles, and the third gives the
            // point on the curve.
            var f0 = (1 - a) * p0 + a * p1;
            var f1 = (1 - a) * p1 + a * p2;
            var f2 = (1 - a) * p2 + a * p3;

            var v0 = (1 - a) * f0 + a * f1;
            var v1 = (1 - a) * f1 + a * f2;
            var point = (1 - a) * v0 + a * v1;

            // The new key sits at the requested time, with the curve's Y value at parameter a.
            var interpolated = new Vector2(time, point.Y);

            // Shortening the neighbours' inner handles and giving the new key the split handles
            // reshapes the segment into two halves that follow the original curve.
            leftKeyFrame.RightHandle = (FloatBezierKnot) (f0 - p0);
            var newLeftHandle = (FloatBezierKnot) (v0 - interpolated);
            var newRightHandle = (FloatBezierKnot) (v1 - interpolated);
            rightKeyFrame.LeftHandle = (FloatBezierKnot) (f2 - p3);
            var newKeyFrame = new FloatBezierKeyframe(time, interpolated.Y, newLeftHandle, newRightHandle);
            AddKeyFrames(newKeyFrame);

            return newKeyFrame;
        }

        public void Smooth(Keyframe keyFrame, float scale)
        {
            // The scale is stored even when there are too few keys to smooth.
            SmoothAmount = scale;
            if (this.KeyFrames.Count < 2)
            {
                return;
            }
            // A key of another type, or one that is not on this track, gives -1. In that case
            // nothing is smoothed, but the change event still fires below.
            int index = this.IndexOf(keyFrame as FloatBezierKeyframe);
            if (index != -1)
            {
                this.SuspendUpdate();

                // End keys have only one neighbour. The tangent computed on the inner side is
                // mirrored onto the outer side.
                if (index == 0)
                {
                    Smoothers.SmoothFloat(this.KeyFrames[index], null, this.KeyFrames[index + 1], scale);
                    this.KeyFrames[index].MirrorRightToLeftTangent();
                }
                else if (index == this.KeyFrames.Count - 1)
                {
                    Smoothers.SmoothFloat(this.KeyFrames[index], this.KeyFrames[index - 1], null, scale);
                    this.KeyFrames[index].MirrorLeftToRightTangent();
                }
                else
                {
                    Smoothers.SmoothFloat(this.KeyFrames[index], this.KeyFrames[index - 1], this.KeyFrames[index + 1], scale);
                }

                this.ResumeUpdate();
            }

            RaiseKeyFramesChanged();
        }

        public void Smooth(float scale)
        {
            SmoothAmount = scale;
            if (KeyFrames.Count < 2)
            {
                return;
            }

            SuspendUpdate();
            
            for (var i = 0; i < KeyFrames.Count; i++)
            {
                if (i == 0)
                {
                    // A looped track treats the last key as a return to the first. The first key's
                    // missing left neighbour is therefore a clone of the second-to-last key,
                    // shifted back by the length of the final segment. With keys at 0, 4 and 10,
                    // the clone sits at 0 - (10 - 4) = -6.
                    if (this.Looped)
                    {
                        var fake = (FloatBezierKeyframe)KeyFrames[this.KeyFrames.Count - 2].Clone();
                        fake.Time = KeyFrames[0].Time - (KeyFrames[KeyFrames.Count - 1].Time - fake.Time);
                        Smoothers.SmoothFloat(KeyFrames[i], fake, KeyFrames[i + 1], scale);
                    }
                    else
                    {
                        Smoothers.SmoothFloat(KeyFrames[i], null, KeyFrames[i + 1], scale);
                    }

                }
                else if (i == KeyFrames.Count - 1)
                {
                    if (this.Looped)
                    {
                        // Likewise, the last key's right neighbour is a clone of the second key
                        // shifted past the end. With keys at 0, 4 and 10, the clone sits at 10 +
                        // (4 - 0) = 14.
                        var fake = (FloatBezierKeyframe)KeyFrames[1].Clone();
                        fake.Time = KeyFrames[i].Time + (fake.Time - KeyFrames[0].Time);
                        Smoothers.SmoothFloat(KeyFrames[i], KeyFrames[i - 1], fake, scale);
                    }
                    else
                    {
                        Smoothers.SmoothFloat(KeyFrames[i], KeyFrames[i - 1], null, scale);
                    }
                }
                else
                {
                    Smoothers.SmoothFloat(KeyFrames[i], KeyFrames[i - 1], KeyFrames[i + 1], scale);
                }
            }
            // Updates resume only after every key is smoothed, and then one change event covers
            // the whole pass.
            ResumeUpdate();
            RaiseKeyFramesChanged();
        }
    }
}
