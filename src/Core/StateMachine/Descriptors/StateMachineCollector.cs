/*
 * Records state and transition registrations keyed by an arbitrary source object; a transition
 * names its endpoints by the source objects of their states rather than by descriptors.
 */
using System.Collections.Generic;

namespace SeldaVik.Core.StateMachine.Descriptors
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class StateMachineCollector
    {
        public void RegisterState(object source, StateDescriptor descriptor)
        {
            // Registering the same source again replaces the earlier entry instead of throwing.
            stateDescriptors[source] = descriptor;
        }

        public void RegisterTransition(object source, object fromStateSource, object toStateSource) 
        {
            transitionDescriptors[source] = new TransitionSource(fromStateSource, toStateSource);
        }

        private Dictionary<object, StateDescriptor> stateDescriptors = new Dictionary<object, StateDescriptor>();

        private Dictionary<object, TransitionSource> transitionDescriptors = new Dictionary<object, TransitionSource>();

        /// <summary>
        /// Holds the pair of source keys for a transition's start and end states.
        /// </summary>
        private class TransitionSource 
        {
            public TransitionSource(object fromSource, object toSource) 
            {
                this.fromSource = fromSource;
                this.toSource = toSource;
            }

            public object fromSource;

            public object toSource;
        }
    }
}
