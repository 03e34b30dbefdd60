/*
 * Event arguments naming the State that was activated or deactivated; the state is required, so
 * handlers can read it without a null check.
 */
using System;

namespace SeldaVik.Core.StateMachine
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class StateEventArgs : EventArgs
    {
        public StateEventArgs(State state)
        {
            if (state == null) 
            {
                throw new ArgumentNullException("state");
            }
            
            this.state = state;
        }

        public State State 
        { 
            get
            {
                return this.state;
            }
        }

        private readonly State state;
    }
}
