#region Using Directives

using System;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime.Timeliner;

#endregion Using Directives

namespace SeldaVik.Library.Timeline
{
    /// <summary>
    /// Basic nodes for tracks.
    /// </summary>
    [FunctionLibrary("Timeliner")]
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class TrackNodes
    {
        /// <summary>
        /// Sample a TrackEvaluator at the specified time with a specified PlayMode
        /// </summary>
        /// <param name="evaluator">the track evaluator</param>
        /// <param name="time">the time to sample the track</param>
        /// <param name="playMode">the play mode (Once, Loop or PingPong)</param>
        /// <returns>the interpolated value at the specified time</returns>
        [Metadata("flt.library.base.timeliner.sampletrack", "SampleTrack", "Timeline", SubCategory = "", Author="daldetro")]
        [Slicewise(false)]
        [Operator(false)]
        [OpenGeneric()]        
        public static T SampleTrack<T>(ITrackEvaluator<T> evaluator, TimeSpan time, PlayMode playMode)
        {
            // A null evaluator yields default(T). Time is converted to float seconds, so precision
            // drops for long spans.
            if (evaluator == null)
                return default(T);
            return evaluator.GetValue((float)time.TotalSeconds, playMode);
        }
    }
}
