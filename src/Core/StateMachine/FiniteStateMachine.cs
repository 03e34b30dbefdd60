/*
 * Runs a set of States linked by Transitions and tracks which state is current. The machine learns
 * the current state through each attached State's Activated event, so a state becomes current only
 * through State.Activate, whether ResetToState or a firing Transition calls it. Each Process call
 * tries the transitions leaving the current state, and StateChanged records that an activation
 * happened since the last ResetChange. The first attached state becomes the default and is
 * activated at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SeldaVik.Core.StateMachine
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public sealed class FiniteStateMachine
    {
        public FiniteStateMachine()
        {
            // The lists are public and mutable; a state added to States directly, rather than
            // through AttachState, gets no Activated subscription, so CurrentState never follows
            // it.
            States = new List<State>();
            Transitions = new List<Transition>();
        }

        public List<State> States { get; private set; }

        public List<Transition> Transitions { get; private set; }

        public State DefaultState { get { return defaultstate; } set
            {
                // While IgnoreDefault is true, assignments are dropped silently and no event is
                // raised.
                if (IgnoreDefault) 
                {
                    return;
                }

                defaultstate = value;
                if (DefaultStateChanged != null) 
                {
                    DefaultStateChanged(this, EventArgs.Empty);
                }
            } 
        }

        public bool IgnoreDefault { get; set; }

        public float GlobalTimer { get; set; }

        public event EventHandler DefaultStateChanged;

        public void GlobalReset()
        {
            // With no states nothing happens; a null DefaultState is not in States, so
            // ResetToState then does nothing as well.
            if (States.Count > 0)
            {
                ResetToState(DefaultState);
            }
        }

        public bool StateChanged { get; private set; }

        public void ResetChange()
        {
            StateChanged = false;
        }

        public void ResetToState(State state)
        {
            if (States.Contains(state))
            {
                // Every other state is deactivated, which raises its Deactivated event even if it
                // was not current, before the target is activated, so the target's Activated event
                // makes it current last.
                for (int i = 0; i < States.Count; i++)
                {
                    if (States[i] != state)
                    {
                        States[i].Deactivate();
                    }
                }
                state.Activate();
            }
        }

        public void Process()
        {
            for (int i = 0; i < Transitions.Count; i++)
            {
                Transition transition = Transitions[i];
                // CurrentState can change inside this loop: with transitions A to B and then B to
                // C in that order, both conditions met and no hold times, one Process call moves A
                // to C.
                if (transition.FromState == CurrentState)
                {
                    transition.ProcessWithActivator(this);
                }
            }
        }

        public void AttachState(State state)
        {
            if (state == null)
            {
                throw new ArgumentNullException("state");
            }
            if (!States.Contains(state))
            {
                States.Add(state);
                state.Activated += OnStateActivated;
                // Only the first attached state becomes the default and is activated; states
                // attached later start inactive.
                if (States.Count == 1)
                {
                    this.DefaultState = state;
                    GlobalReset();
                }
            }
        }

        public void DetachState(State state)
        {
            if (state == null)
            {
                throw new ArgumentNullException("state");
            }
            if (States.Contains(state))
            {
                // Detaching the current state leaves the machine with no current state until
                // another state is activated.
                if (state == CurrentState)
                {
                    CurrentState = null;
                }
                state.Activated -= OnStateActivated;
                States.Remove(state);
            }
        }

        private void OnStateActivated(object sender, StateEventArgs args)
        {
            this.CurrentState = args.State;
            // The flag stays true until ResetChange clears it.
            StateChanged = true;
        }

        public State CurrentState { get; private set; }

        private State defaultstate;
    }
}
