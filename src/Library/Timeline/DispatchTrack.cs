/*
 * Plays a track of type TValue once, from time 0, each time it is started, and is meant to be
 * called once per evaluation. The node keeps the start moment from the context clock and evaluates
 * at the elapsed time multiplied by speed. When that time passes the last keyframe, or when cancel
 * is set, playback stops and the value at time 0 is returned again. If the track is missing or of
 * another type, valid is false and the default value is returned.
 */
#region Using Directives

using System;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime.Timeliner;
using SeldaVik.API;
using System.Linq;

#endregion Using Directives

namespace SeldaVik.Library.Timeline
{
    /// <summary>
    /// Plays a track once from its start when triggered.
    /// </summary>
    [ServiceImporter]
    [OpenGeneric]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class DispatchTrack<TValue> 
    {
        /// <summary>
        /// Supplies the clock that playback time is measured against.
        /// </summary>
        private IFlareContext flareContext;
        public DispatchTrack(IFlareContext flareContext, ClipManagerBase clips)
        {            
            this.flareContext = flareContext;
            this.clips = clips;
        }

        ITrack currentTrack;
        ITrackEvaluator<TValue> currentTrackEvaluator;
        ClipManagerBase clips;

        /// <summary>
        /// Whether playback is in progress. It stays true across calls until the end is passed,
        /// cancel is set or the track changes.
        /// </summary>
        bool isdispatching;
        TimeSpan startDispatchTime;

        /// <summary>
        /// Set only when the track changes, so it reflects the keyframes as they were at that
        /// moment.
        /// </summary>
        float maxtracklength;

        [Metadata("flt.library.timeline.dispatchclip", "DispatchClip", "Timeline", SubCategory = "Animation", Author = "daldetro")]
        [Slicewise(false)]
        [Operator(false)]
        public TValue Apply(out bool valid, ITrack track, bool start, bool cancel, float speed = 1.0f)
        {
            // Switching tracks cancels any running dispatch and re-resolves the evaluator. If the
            // new track's type does not match TValue, no evaluator is used.
            if (track != currentTrack){
                currentTrack = track;
                isdispatching = false;
                currentTrackEvaluator = null;
                if (currentTrack != null && typeof(TValue) == currentTrack.DataType){
                    // Only reached when the track's DataType is exactly TValue. A null result
                    // leaves the node invalid until a different track is passed.
                    currentTrackEvaluator = clips.GetEvaluatorOrNull<TValue>(track);
                    if (currentTrackEvaluator != null){                        
                        // The playback end is the time of the last keyframe, or 0 if the
                        // track has no keyframes.
                        maxtracklength =  currentTrack.RawKeyFrames.Any() ? currentTrack.RawKeyFrames.Last().Time : 0f;
                    }
                }
            }

            if (currentTrackEvaluator != null){
                valid = true;
                // Cancel is checked first, so it overrides start in the same call and always
                // returns the value at time 0.
                if (cancel){
                    isdispatching = false;
                    return currentTrackEvaluator.GetValue(0, PlayMode.Once);
                }else if (isdispatching){
                    var time = this.flareContext.Time;
                    // The elapsed time is measured in seconds from the start: started at 10 s, now
                    // at 11.5 s, with speed 2, the track is sampled at 3 s.
                    float delta = (float)(time.TotalSeconds - startDispatchTime.TotalSeconds) * speed;

                    // A delta equal to the last keyframe time is still sampled. Only a larger
                    // delta ends playback and returns to the start value.
                    if (delta > maxtracklength){
                        isdispatching = false;
                        return currentTrackEvaluator.GetValue(0, PlayMode.Once);
                    }else{
                        return currentTrackEvaluator.GetValue(delta, PlayMode.Once);
                    }

                }else{
                    // Start acts on its level, not on a rising edge. While start stays true,
                    // playback begins again on the call after the previous run ends.
                    if (start){
                        isdispatching = true;
                        startDispatchTime = flareContext.Time;
                    }
                    // The call that starts playback still returns the value at time 0. Advancing
                    // begins on the next call.
                    return currentTrackEvaluator.GetValue(0, PlayMode.Once);
                }
            }else{
                // Signals that no usable evaluator exists, so the returned default must not be
                // taken as a track value.
                valid = false;
                return default(TValue);
            }
        }
    }
}
