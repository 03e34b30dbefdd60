/*
 * Condition that holds once the current state has been active for at least idleTime, as
 * accumulated by State.Step.
 */
namespace SeldaVik.Core.StateMachine
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class IdleTransitionActivator : ITransitionActivator
    {
        public IdleTransitionActivator(float idleTime)
        {
            this.idleTime = idleTime;
        }

        public bool IsActive(FiniteStateMachine stateMachine)
        {
            // With idleTime 2, two Step(1) calls on the current state make this true; it requires
            // a current state.
            return stateMachine.CurrentState.ActiveTime >= idleTime;
        }

        private readonly float idleTime;
    }
}
