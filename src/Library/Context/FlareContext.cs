using System;
using System.Runtime.InteropServices;
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Context
{
    [ServiceImporter]
    [ComVisible(false)]
    public class FlareContext
    {
        readonly IFlareContext flareContext;

        public FlareContext(IFlareContext flareContext)
        {
            this.flareContext = flareContext;
        }

        /// <summary>
        /// Gets local context time
        /// </summary>
        /// <returns> the time of context </returns>
        [Operator]
        [Metadata("flt.library.base.flareContext.currenttime", "Time", "System",
            SubCategory = "Context",
            Author = "Seldavik",
            Help = "Gets time from flare context global clock")]
        public TimeSpan Time()
        {
            return flareContext.Time;
        }

        /// <summary>
        /// Gets elapsed time of context
        /// </summary>
        /// <returns> the time of context </returns>
        [Operator]
        [Metadata("flt.library.base.flareContext.elapsed", "Elapsed", "System",
            SubCategory = "Context",
            Author = "Seldavik",
            Help = "Gets elapsed time for last frame")]
        public TimeSpan Elapsed()
        {
            return flareContext.Elapsed;
        }

        /// <summary>
        /// Gets local context time
        /// </summary>
        /// <returns> the time (in seconds) of context </returns>
        [Operator]
        [Metadata("flt.library.base.flareContext.currenttimeseconds", "TotalSeconds", "System",
            SubCategory = "Context",
            Author = "Seldavik",
            Help = "Gets time from flare context global clock")]
        public float TimeSeconds()
        {
            // Converts to single precision, which loses sub-millisecond detail as the clock gets
            // large.
            return (float)flareContext.Time.TotalSeconds;
        }
    }

    [ServiceImporter]
    [ComVisible(false)]
    public class Timings : IDisposable
    {
        readonly IFlareContext flareContext;

        System.Diagnostics.Stopwatch sw;

        TimeSpan lastFrameTime;
        TimeSpan lastEvaluateTime;

        public Timings(IFlareContext flareContext)
        {
            // The stopwatch starts at construction, so the first frame time spans from
            // construction to the first OnBeginFrame.
            sw = System.Diagnostics.Stopwatch.StartNew();
            this.flareContext = flareContext;
            this.flareContext.OnBeginFrame += OnBeginFrame;
            this.flareContext.OnEndEvaluate += OnEndEvaluate;
        }

        void OnBeginFrame(object sender, EventArgs e)
        {
            // Reads the elapsed time before restarting, so lastFrameTime covers one whole
            // begin-to-begin interval.
            lastFrameTime = sw.Elapsed;
            sw.Restart();
        }

        void OnEndEvaluate(object sender, EventArgs e)
        {
            // Measured from the last frame start, so this is the time from frame begin to the end
            // of evaluation.
            lastEvaluateTime = sw.Elapsed;
        }

        /// <summary>
        /// Unhooks both handlers so the context no longer keeps this instance alive or calls it.
        /// </summary>
        public void Dispose()
        {
            flareContext.OnBeginFrame -= OnBeginFrame;
            flareContext.OnEndEvaluate -= OnEndEvaluate;
        }

        /// <summary>
        /// Gets timings from flare context
        /// </summary>
        /// <param name="rawEevaluateTime">Returns the raw evaluation time for context (excludes)</param>
        /// <param name="evaluateTime">Returns the raw time of evaluation</param>
        /// <param name="frameTime">Returns physical duration of flare context</param>
        /// <param name="framesPerSecond">Calculates frames per seconds given elapsed time</param>
        [Operator]
        [Metadata("flt.library.base.flareContext.timing", "Timings", "System",
            SubCategory = "Context",
            Author = "Seldavik",
            Help = "Gets timings info from flare")]
        public void GetTimings(
            out TimeSpan rawEevaluateTime, out TimeSpan evaluateTime, out TimeSpan frameTime, out float framesPerSecond)
        {
            rawEevaluateTime = flareContext.EvaluationTime;
            evaluateTime = lastEvaluateTime;
            frameTime = lastFrameTime;
            // 1000 divided by frame milliseconds, so 16.67 ms gives about 60 fps; before any frame
            // the duration is zero and this gives Infinity.
            framesPerSecond = 1000f / (float)lastFrameTime.TotalMilliseconds;
        }
    }
}
