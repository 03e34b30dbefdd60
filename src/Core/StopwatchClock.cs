/*
 * Keeps time with a Stopwatch that starts when the clock is constructed. CurrentTime adds a fixed
 * offset to the stopwatch's running time. Elapsed counts from the most recent Play. Pause halts
 * counting, and Stop zeroes it.
 */
using System;
using System.Diagnostics;

namespace SeldaVik.Core
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class StopwatchClock : IClock, IClock2
    {
        /// <summary>
        /// Counting starts at construction. CurrentTime is elapsed time plus the offset, e.g. 5 s
        /// initial after 2 s reads 7 s.
        /// </summary>
        public StopwatchClock(TimeSpan initial)
        {
            this.initial = initial;
            this.stopwatch = Stopwatch.StartNew();
        }

        public StopwatchClock()
        {
            this.initial = TimeSpan.Zero;
            this.stopwatch = Stopwatch.StartNew();
        }

        public TimeSpan CurrentTime 
        { 
            get 
            {
                return stopwatch.Elapsed + initial;
            } 
        }

        public TimeSpan Elapsed
        {
            get
            {
                return stopwatch.Elapsed - playStart;
            }
        }

        public void Play()
        {
            stopwatch.Start();
            // The mark is taken after Start, so Elapsed restarts at each Play. For example, Play
            // at 3 s of running time means that 5 s later Elapsed reads 2 s.
            playStart = stopwatch.Elapsed;
        }

        public void Pause()
        {
            stopwatch.Stop();
        }

        public void Stop()
        {
            // Reset also stops the stopwatch, so CurrentTime reads just the initial offset until
            // Play.
            stopwatch.Reset();
            playStart = TimeSpan.Zero;
        }

        private readonly TimeSpan initial;

        private TimeSpan playStart;
        
        private readonly Stopwatch stopwatch;
    }
}
