/*
 * Wraps an operating system stopwatch that is created and started on the first call, then paused,
 * resumed or zeroed by the enabled and reset inputs.
 */
using System;
using System.Runtime.InteropServices;

using SeldaVik.Core;

using SeldaVik.Runtime;

using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Animation
{
    [Stateful]
    [ComVisible(false)]
    public class StopWatch
    {
        System.Diagnostics.Stopwatch stopswatch;

        [Metadata("flt.library.base.diagnostics.stopwatch", "Stopwatch", "Animation", SubCategory = "Diagnostics", Author = "Seldavik", Help = "Uses an operating system stopwatch for animation, please note, that this should be used for diagnostic purposes only")]
        [Slicewise(false), Operator(false)]
        public TimeSpan Stopwatch(bool enabled = true, [BoolBehaviour(BoolBehaviour.Bang)]bool reset = false)
        {
            if (stopswatch == null) 
            {
                stopswatch = System.Diagnostics.Stopwatch.StartNew();
            }

            if (reset)
            {
                // Reset zeroes the elapsed time and stops the stopwatch; if enabled is set, the
                // check below starts it again on the same call.
                stopswatch.Reset();
            }

            // Stopping keeps the elapsed time, so a later enabled call resumes from it rather than
            // from zero.
            if(!enabled && stopswatch.IsRunning)
            {
                stopswatch.Stop();
            }

            if(enabled && !stopswatch.IsRunning)
            {
                stopswatch.Start();
            }

            return stopswatch.Elapsed;
        }
    }

}
