/*
 * Measures GPU time for each frame with one time-range query driven by the context's frame events.
 * The range opens on OnBeginFrame and closes on OnEndEvaluate, and on OnEndFrame the elapsed time
 * is read and cached if available. Timestamp returns that cache, which is TimeSpan.Zero until the
 * first successful read. Dispose detaches the handlers and then releases the query.
 */
using SeldaVik.API;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Runtime.Attributes;
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    [ComVisible(false)]
    public class GlobalTimestamp : IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private IFlareContext flareContext;
        private SeldaVik.Graphics.Direct3D11.Queries.SingleTimeRangeQuery query;
        /// <summary>
        /// Latest measured duration; it is replaced only when TryGetTimeRange succeeds.
        /// </summary>
        private TimeSpan gpuTime;

        public GlobalTimestamp(IFlareContext flareContext, Direct3D11GraphicsDevice graphicsDevice)
        {
            if (flareContext == null) { throw new ArgumentNullException("flareContext"); }
            if (graphicsDevice == null) { throw new ArgumentNullException("graphicsDevice"); }
            this.flareContext = flareContext;
            this.graphicsDevice = graphicsDevice;

            // One query is reused across all frames.
            this.query = this.graphicsDevice.Queries.CreateTimeRange();

            this.flareContext.OnBeginFrame += this.Context_OnBeginFrame;
            this.flareContext.OnEndEvaluate += this.Context_OnEndEvaluate;
            this.flareContext.OnEndFrame += this.Context_OnEndFrame;
        }

        [Metadata("flt.library.graphics.direct3d11.dbg.timestamp", "Timestamp", "Direct3D11", SubCategory = "Global", Author = "jdoe", Help = "")]
        [Operator(false)]
        public TimeSpan Timestamp()
        {
            return gpuTime;
        }

        private void Context_OnBeginFrame(object sender, EventArgs e)
        {
            this.graphicsDevice.GraphicsContext.Queries.BeginTimeRange(query);
        }

        private void Context_OnEndEvaluate(object sender, EventArgs e)
        {
            // The range closes at the end of evaluation, so GPU work submitted after OnEndEvaluate
            // in the same frame falls outside the measured time.
            this.graphicsDevice.GraphicsContext.Queries.EndTimeRange(query);
        }

        private void Context_OnEndFrame(object sender, EventArgs e)
        {
            TimeSpan ts;
            // If the result is not ready yet, the earlier value is kept, so Timestamp can lag by
            // one or more frames.
            if (this.graphicsDevice.GraphicsContext.Queries.TryGetTimeRange(this.query, out ts))
            {
                gpuTime = ts;
            }
        }

        public void Dispose()
        {
            // Unsubscribe first so no handler uses the query after it is disposed.
            this.flareContext.OnBeginFrame -= this.Context_OnBeginFrame;
            this.flareContext.OnEndEvaluate -= this.Context_OnEndEvaluate;
            this.flareContext.OnEndFrame -= this.Context_OnEndFrame;
            this.query.Dispose();
        }
    }
}
