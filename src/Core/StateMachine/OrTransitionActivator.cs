/*
 * Combines two transition conditions so that a transition fires when either one is active.
 */
using System;

namespace SeldaVik.Core.StateMachine
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class OrTransitionActivator : ITransitionActivator
    {
        private readonly ITransitionActivator first;

        private readonly ITransitionActivator second;

        public OrTransitionActivator(ITransitionActivator first, ITransitionActivator second)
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
            // The || short-circuits: when first is active, second is not evaluated, so side
            // effects in second happen only when first is inactive.
            return first.IsActive(stateMachine) || second.IsActive(stateMachine);
        }
    }
}
