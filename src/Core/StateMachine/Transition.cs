/*
 * A directed edge between two States that switches from FromState to ToState when its activator
 * reports active and the source state is current and has been held long enough.
 */
namespace SeldaVik.Core.StateMachine
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class Transition
    {
        /// <summary>
        /// Leaves the activator unset, so this instance supports Process but not
        /// ProcessWithActivator.
        /// </summary>
        public Transition() 
        {
        }

        public Transition(ITransitionActivator activator)
        {
            this.activator = activator;
        }

        public bool IsValid
        {
            get
            {
                if (FromState == null || ToState == null)
                {
                    return false;
                }
                return true;
            }
        }

        public bool ProcessWithActivator(FiniteStateMachine stateMachine)
        {
            if (activator.IsActive(stateMachine))
            {
                // Returns true whenever the activator is active, even if Process then declines to
                // switch because the hold time is not met.
                Process();
                return true;
            }

            return false;
        }

        public void Process()
        {
            if (FromState.IsCurrent)
            {
                // With MinimumHoldTime 1.5 and ActiveTime 1.0 nothing happens; at 1.5 or more the
                // switch occurs.
                if (FromState.ActiveTime >= FromState.MinimumHoldTime)
                {
                    // Deactivating first means the target's Activated event comes last, so the
                    // machine ends with ToState current.
                    FromState.Deactivate();
                    ToState.Activate();
                }
            }
        }

        public State FromState { get; set; }

        public State ToState { get; set; }

        private readonly ITransitionActivator activator;
    }
}
