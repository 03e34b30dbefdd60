/*
 * Turns a StateMachineDescriptor into a runnable FiniteStateMachine. Each StateDescriptor becomes
 * a State, and each TransitionDescriptor becomes a Transition between the States built for its
 * endpoints. A dictionary from descriptor to State links the two passes, so states must be built
 * before transitions.
 */
using System;
using System.Collections.Generic;

namespace SeldaVik.Core.StateMachine.Descriptors
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class StateMachineBuilder
    {
        private readonly StateMachineDescriptor stateMachineDescriptor;

        public StateMachineBuilder(StateMachineDescriptor descriptor)
        {
            if (descriptor == null)
            {
                throw new ArgumentNullException("descriptor");
            }

            stateMachineDescriptor = descriptor;
        }

        public FiniteStateMachine Build()
        {
            var sm = new FiniteStateMachine();

            // Keys are StateDescriptor references; that class does not override equality, so two
            // descriptors with the same name become two separate states.
            var descriptorStateMap = new Dictionary<StateDescriptor, State>();

            // States
            for (int i = 0; i < stateMachineDescriptor.States.Count; i++)
            {
                var state = stateMachineDescriptor.States[i];
                
                var newState = new State();

                newState.Name = state.Name;

                newState.MinimumHoldTime = state.MinimumHoldTime;

                // The default is matched by reference. If it is the first listed state,
                // AttachState makes it current; for a later one only DefaultState is set, so the
                // first listed state stays current until GlobalReset.
                if (state == stateMachineDescriptor.DefaultState) 
                {
                    sm.DefaultState = newState;
                }

                // Listing the same descriptor twice makes Add throw ArgumentException.
                descriptorStateMap.Add(state, newState);
                sm.AttachState(newState);
            }

            // Transitions
            for (int i = 0; i < stateMachineDescriptor.Transitions.Count; i++)
            {
                var transition = stateMachineDescriptor.Transitions[i];
                // The activator factory is called during every Build, so a factory that creates
                // new objects gives each built machine its own activators.
                var newTransition = new Transition(transition.Activator());
                // An endpoint that is not in the descriptor's state list throws
                // KeyNotFoundException.
                newTransition.FromState = descriptorStateMap[transition.From];
                newTransition.ToState = descriptorStateMap[transition.To];

                sm.Transitions.Add(newTransition);
            }

            return sm;
        }
    }
}
