/*
 * Provides a clock that never reads real time: time moves forward only when NextFrame is called,
 * by a fixed step of one over the frame rate. Elapsed therefore reports the same value every
 * frame, and Stop rewinds to zero. Pause and Play do nothing.
 */
using System;
using System.Runtime.InteropServices;

using SharpDX;

namespace SeldaVik.Core
{
    [ComVisible( false )]
    public sealed class FixedTimeStepClock : IClock2
    {
        private TimeSpan frameStep;
        private TimeSpan currentTime;

        public FixedTimeStepClock(float frameRate)
        {
            // A rate of 60 gives a step of about 16.67 ms. A rate of zero gives an infinite step,
            // which TimeSpan.FromSeconds rejects with an exception.
            this.frameStep = TimeSpan.FromSeconds( 1.0f / frameRate );
            this.currentTime = new TimeSpan();
        }

        public TimeSpan CurrentTime
        {
            get { return this.currentTime; }
        }

        /// <summary>
        /// This reports the fixed step, not the time since the last call.
        /// </summary>
        public TimeSpan Elapsed
        {
            get { return this.frameStep; }
        }

        public void NextFrame()
        {
            this.currentTime += this.frameStep;
        }

        public void Pause()
        {
        }

        public void Play()
        {
        }

        public void Stop()
        {
            this.currentTime = new TimeSpan();
        }
    }
}
