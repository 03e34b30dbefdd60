/*
 * Five callback stages in order; StageCount equals 5, the number of stages before it.
 */
namespace SeldaVik.Graphics.Direct3D11.Flex.Interop
{
    public enum SolverCallbackStage
    {
        IterationStart,
        IterationEnd,
        SubstepBegin,
        SubstepEnd,
        UpdateEnd,
        StageCount
    }
}
