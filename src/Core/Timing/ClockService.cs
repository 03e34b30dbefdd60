/*
 * A clock service that hands out a stopwatch-backed default clock until a custom clock is
 * installed; the custom clock then takes over until it is released. SetCustomClock and ResetClock
 * work as a claim-and-release pair matched by reference.
 */
using System;
using System.Runtime.InteropServices;

using SeldaVik.Core.Timing;
using SeldaVik.Core.Services;

namespace SeldaVik.Core.Timing
{
    [ApplicationService ("Clock")]
    [ComVisible( false )]
    public sealed class ClockService
    {
        private IClock2 defaultClock;
        private IClock2 customClock;

        public ClockService()
        {
            this.defaultClock = new StopwatchClock();
        }

        public IClock2 CurrentClock
        {
            get
            {
                return customClock == null ? this.defaultClock : customClock;
            }
        }

        public bool SetCustomClock( IClock2 clock )
        {
            // Only the first claimant wins. A second call while a custom clock is set returns
            // false and keeps the first clock.
            if ( customClock == null )
            {
                this.customClock = clock;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Releasing the installed clock clears it and returns true. Passing any other clock while
        /// one is installed throws. Releasing when none is installed returns false.
        /// </summary>
        public bool ResetClock( IClock2 clock )
        {
            if ( this.customClock != null && this.customClock == clock )
            {
                this.customClock = null;
                return true;
            }
            else if( this.customClock != null && this.customClock != clock )
            {
                throw new InvalidOperationException("Tried to release a non assigned clock");
            }
            else
                return false;
        }
    }
}
