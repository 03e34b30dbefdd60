/*
 * Immutable description of a whole state machine: its states, the transitions between them, its
 * signals and the state to start in. StateMachineBuilder reads the states and transitions to
 * create a FiniteStateMachine and matches the default state against the state list by reference.
 * None of the four arguments may be null.
 */
using System;
using System.Collections.Generic;

namespace SeldaVik.Core.StateMachine.Descriptors
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public sealed class StateMachineDescriptor
    {
        public StateMachineDescriptor(
            IReadOnlyList<StateDescriptor> states, 
            IReadOnlyList<TransitionDescriptor> transitions, 
            IReadOnlyList<SignalDescriptor> signals,
            StateDescriptor defaultState)
        {
            if (states == null)
            {
                throw new ArgumentNullException("states");
            }
            
            if (transitions == null)
            {
                throw new ArgumentNullException("transitions");
            }

            if (signals == null)
            {
                throw new ArgumentNullException("signals");
            }

            if (defaultState == null)
            {
                throw new ArgumentNullException("defaultState");
            }

            // The lists are kept as given rather than copied, so changes the caller makes to the
            // underlying lists later are visible here.
            this.states = states;
            this.transitions = transitions;
            this.signals = signals;
            // Membership of defaultState in states is not checked; if this exact object is not in
            // the list, the builder never assigns it, and the built machine keeps the first listed
            // state as its default.
            this.defaultState = defaultState;
        }

        public IReadOnlyList<StateDescriptor> States
        {
            get
            {
                return this.states;
            }
        }

        public IReadOnlyList<TransitionDescriptor> Transitions
        {
            get
            {
                return this.transitions;
            }
        }

        public IReadOnlyList<SignalDescriptor> Signals 
        { 
            get 
            {
                return this.signals;
            } 
        }

        public StateDescriptor DefaultState
        {
            get
            {
                return defaultState;
            }
        }

        private readonly IReadOnlyList<TransitionDescriptor> transitions;

        private readonly IReadOnlyList<StateDescriptor> states;

        private readonly IReadOnlyList<SignalDescriptor> signals;

        private readonly StateDescriptor defaultState;
    }
}
