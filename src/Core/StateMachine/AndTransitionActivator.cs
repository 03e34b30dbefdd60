/*
 * Combines two transition conditions so that a transition fires only when both are active.
 */
using System;

namespace SeldaVik.Core.StateMachine
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class AndTransitionActivator : ITransitionActivator
    {
        private readonly ITransitionActivator first;
        private readonly ITransitionActivator second;

        public AndTransitionActivator(ITransitionActivator first, ITransitionActivator second)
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
            // The && short-circuits: when first is inactive, second is not evaluated, so any side
            // effects in second happen only when first holds.
            return first.IsActive(stateMachine) && second.IsActive(stateMachine);
        }
    }
}
