/*
 * Immutable description of one directed transition between two distinct state descriptors, plus a
 * factory that produces the condition deciding when it fires.
 */
using System;
using System.Linq;

namespace SeldaVik.Core.StateMachine.Descriptors
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public sealed class TransitionDescriptor
    {
        /// <summary>
        /// The activator is passed as a factory, not an instance, so each call to
        /// StateMachineBuilder.Build can obtain a fresh activator.
        /// </summary>
        public TransitionDescriptor(StateDescriptor from, StateDescriptor to, Func<ITransitionActivator> activator)
        {
            if (from == null) 
            {
                throw new ArgumentNullException("from");
            }

            if (to == null)
            {
                throw new ArgumentNullException("to");
            }

            if (activator == null)
            {
                throw new ArgumentNullException("activator");
            }

            // Compares references: a descriptor paired with itself is rejected, while two distinct
            // descriptors with the same name are allowed.
            if (from == to)
            {
                throw new ArgumentException("transition cannot go to the same state", "from/to");
            }
            
            this.from = from;
            this.to = to;
            this.activator = activator;
        }

        public StateDescriptor From
        {
            get
            {
                return this.from;
            }
        }

        public StateDescriptor To
        {
            get
            {
                return this.to;
            }
        }

        /// <summary>
        /// Returns the factory itself; callers invoke it to get an activator.
        /// </summary>
        public Func<ITransitionActivator> Activator
        {
            get
            {
                return this.activator;
            }
        }

        private readonly StateDescriptor from;

        private readonly StateDescriptor to;

        private readonly Func<ITransitionActivator> activator;
    }
}
