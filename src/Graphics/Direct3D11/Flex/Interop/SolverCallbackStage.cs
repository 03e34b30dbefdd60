namespace SeldaVik.Graphics.Direct3D11.Flex.Interop
{
    /// <summary>
    /// Define the stage of solver, used to register the solver callback.
    /// </summary>
    public enum SolverCallbackStage
    {
        FLEX_STAGE_INVALID        = -1,
        FLEX_STAGE_POST_INTEGRATE = 0,
        FLEX_STAGE_POST_CONTACT   = 1,
        FLEX_STAGE_POST_CONSTRAINTS = 2,
        /// <summary>
        /// Implicitly 3, one past the last real stage.
        /// </summary>
        FLEX_STAGE_COUNT,
        /// <summary>
        /// Keeps the native enum 32 bits wide.
        /// </summary>
        FLEX_STAGE_FORCE_DWORD    = 0x7fffffff
    }
}
