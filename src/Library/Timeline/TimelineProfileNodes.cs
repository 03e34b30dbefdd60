/*
 * Measures how long each timeline evaluation takes. One stopwatch is restarted when the manager
 * raises BeginEvaluate and stopped when it raises EndEvaluate, and the duration of the last
 * finished evaluation is stored. Profile returns that stored value, which is zero until a first
 * evaluation has finished.
 */
#region Using Directives

using System;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime.Timeliner;
using System.Diagnostics;

#endregion Using Directives

namespace SeldaVik.Library.Timeline
{
    /// <summary>
    /// Provides some profiling on the Timeliner evaluation
    /// </summary>
    [ServiceImporter]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class TimelineProfileNodes
    {
        #region Constructor

        readonly TimelineManagerBase timeline;

        private Stopwatch stopWatch;
        /// <summary>
        /// Written only in EndEvaluate, so Profile never sees a measurement that is still running.
        /// </summary>
        private TimeSpan lastTime;

        public TimelineProfileNodes(TimelineManagerBase timeline)
        {
            // Started here, but Restart in BeginEvaluate resets it, so the time before the first
            // evaluation is never reported.
            stopWatch = Stopwatch.StartNew();

            if (timeline == null)
            {
                throw new ArgumentNullException("timeline");
            }

            this.timeline = timeline;

            // Both handlers must be attached for a measurement. They are subscribed once, for the
            // life of this instance.
            this.timeline.BeginEvaluate += BeginEvaluate;
            this.timeline.EndEvaluate += EndEvaluate;
        }

        private void BeginEvaluate(object sender, EventArgs e)
        {
            // Restart sets the elapsed time to zero and starts the watch, so each measurement
            // covers exactly one evaluation.
            stopWatch.Restart();
        }

        private void EndEvaluate(object sender, EventArgs e)
        {
            stopWatch.Stop();
            // Reading Elapsed after Stop gives the duration of this evaluation alone.
            lastTime = stopWatch.Elapsed;
        }        

        #endregion

        [Metadata("flt.library.base.timeliner.profile", "Profile", "Timeline", SubCategory = "", Author="daldetro")]
        [Operator(false)]

        public TimeSpan Profile()
        {
            return lastTime;         
        }
    }
}
