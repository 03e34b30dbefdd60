/*
 * Caps the frame rate by busy-waiting at the end of each frame. A stopwatch restarted on the
 * context's begin-frame event is polled at end-frame until 1/fps seconds have passed since that
 * restart. Do stores the flag and rate that the handlers read, and Dispose detaches both handlers
 * from the context.
 */
using System;
using System.Runtime.InteropServices;

using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Core.Attributes;

using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Timing
{
    [ServiceImporter]
    [ComVisible( false )]
    public class FrameLimiterNode : IDisposable
    {
        private IFlareContext context;
        private System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();

        private bool enabled;
        private float fps;

        public FrameLimiterNode( IFlareContext context )
        {
            this.context = context;
            this.context.OnBeginFrame += Context_OnBeginFrame;
            this.context.OnEndFrame += Context_OnEndFrame;

            // Started here so that an end-frame arriving before any begin-frame still measures
            // from construction.
            stopwatch.Start();
        }

        void Context_OnEndFrame( object sender , EventArgs e )
        {
            // Example: at 60 fps the budget is about 16.67 ms. A 10 ms frame spins for about 6.67
            // ms more, and a frame already over budget exits after one read. A rate of zero or
            // less skips the wait entirely.
            if ( enabled == true && fps > 0.0f ) {
                float durationMs = ( 1.0f / fps ) * 1000.0f;
                TimeSpan elapsedTime;
                do {
                    elapsedTime = stopwatch.Elapsed;
                }
                while ( elapsedTime.TotalMilliseconds < durationMs );
            }
        }

        void Context_OnBeginFrame( object sender , EventArgs e )
        {
            stopwatch.Restart();
        }

        public void Dispose()
        {
            context.OnBeginFrame -= Context_OnBeginFrame;
            context.OnEndFrame -= Context_OnEndFrame;
        }

        [Metadata( "flt.library.base.timing.framelimiter" , "FrameLimiter" ,
            "Animation",
            SubCategory="Timing",
            Author="Seldavik" )]
        [Operator(true)]
        public void Do( [Default( true )] bool Enabled, float fps=60.0f )
        {
            // The values are only stored here and take effect at the next end-frame event.
            this.enabled = Enabled;
            this.fps = fps;
        }
    }
}
