/*
 * Condition that inverts another one: the transition fires exactly when the wrapped activator
 * reports inactive. The wrapped activator is required at construction.
 */
using System;

namespace SeldaVik.Core.StateMachine
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class NotTransitionActivator : ITransitionActivator
    {
        public NotTransitionActivator(ITransitionActivator activator)
        {
            if (activator == null)
            {
                throw new ArgumentNullException("first");
            }

            this.activator = activator;
        }

        public bool IsActive(FiniteStateMachine stateMachine)
        {
            return !activator.IsActive(stateMachine);
        }

        private readonly ITransitionActivator activator;
    }
}
