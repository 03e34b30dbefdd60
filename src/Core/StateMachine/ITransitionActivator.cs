/*
 * Predicate that decides, for a given FiniteStateMachine, whether a transition is currently
 * active.
 */
namespace SeldaVik.Core.StateMachine {
    public interface ITransitionActivator {
        bool IsActive( FiniteStateMachine stateMachine );
    }
}
