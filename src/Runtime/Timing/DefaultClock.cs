/*
 * Provides frame time by sampling a stopwatch at the start of each frame raised by the context, so
 * CurrentTime stays constant within a frame.
 */
using SeldaVik.API;
using System.Runtime.InteropServices;
using SeldaVik.Core;
using System;
using System.Xml.Serialization;
using System.Diagnostics;

namespace SeldaVik.Runtime.Timing
{
    [ComVisible(false)]
    public class DefaultClock : IClock
    {
        private readonly IFlareContext context;
        private Stopwatch stopwatch;
        private TimeSpan currentTime;

        public DefaultClock(IFlareContext flareContext)
        {
            if (flareContext == null) throw new ArgumentNullException(nameof(flareContext));
            context = flareContext;
            context.OnBeginFrame += FrameBegin;

            currentTime = TimeSpan.Zero;
        }

        private void FrameBegin(object sender, EventArgs e)
        {
            // The first frame only starts the stopwatch and leaves CurrentTime at zero. From the
            // second frame on, CurrentTime holds the time elapsed since that first frame began.
            if (stopwatch == null)
            {
                stopwatch = Stopwatch.StartNew();
            }
            else
            {
                currentTime = stopwatch.Elapsed;
            }
        }

        public TimeSpan CurrentTime => currentTime;
    }
}
