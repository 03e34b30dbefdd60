/*
 * Condition backed by a parameterless function. The state machine argument is ignored, so the
 * result depends only on what the function reads.
 */
using System;

namespace SeldaVik.Core.StateMachine
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class StaticDelegateTransitionActivator : ITransitionActivator
    {
        private readonly Func<bool> activeFunc;

        public StaticDelegateTransitionActivator(Func<bool> activeFunc)
        {
            if (activeFunc == null) 
            {
                throw new ArgumentNullException("activeFunc");
            }
            this.activeFunc = activeFunc;
        }

        public bool IsActive(FiniteStateMachine stateMachine)
        {
            // Called on each check, so the answer can differ between Process calls.
            return activeFunc();
        }
    }
}
