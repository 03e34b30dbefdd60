/*
 * Immutable description of one state: a non-empty name and the minimum time the state must be held
 * before a transition may leave it. StateMachineBuilder copies both onto the State it builds.
 */
using System;

namespace SeldaVik.Core.StateMachine.Descriptors
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public sealed class StateDescriptor 
    {
        public StateDescriptor(string name, float minimumHoldTime)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            if (name == string.Empty)
            {
                throw new ArgumentException("Must not be null or empty", "name");
            }

            this.name = name;
            // The hold time is not validated; Transition compares ActiveTime against it, so 0 or a
            // negative value lets a transition leave at once.
            this.minimumHoldTime = minimumHoldTime;
        }

        public string Name 
        { 
            get 
            {
                return this.name;
            } 
        }

        public float MinimumHoldTime
        {
            get
            {
                return this.minimumHoldTime;
            }
        }

        private readonly string name;

        private readonly float minimumHoldTime;
    }
}
