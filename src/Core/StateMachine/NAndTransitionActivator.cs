/*
 * Condition that holds unless both inner conditions hold, that is, the negation of their
 * conjunction.
 */
using System;

namespace SeldaVik.Core.StateMachine
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class NAndTransitionActivator : ITransitionActivator
    {
        private readonly ITransitionActivator first;
        private readonly ITransitionActivator second;

        public NAndTransitionActivator(ITransitionActivator first, ITransitionActivator second)
        {
            if (first == null)
            {
                throw new ArgumentNullException("first");
            }

            if (second == null)
            {
                throw new ArgumentNullException("second");
            }

            this.first = first;
            this.second = second;
        }

        public bool IsActive(FiniteStateMachine stateMachine)
        {
            // second is evaluated only when first is active. With first and second both true the
            // result is false; any other combination gives true, and when first is false second is
            // never asked.
            if (first.IsActive(stateMachine))
            {
                return !second.IsActive(stateMachine);
            }

            return true;
        }
    }
}
