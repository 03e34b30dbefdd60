namespace SeldaVik.Core.Graphics
{
    /// <summary>
    /// Specifies the coordinate space in which geometry is rendered.
    /// </summary>
    public enum RenderSpace
    {
        /// <summary>
        /// Default projection method that uses a 3D-to-2D perspective transform.
        /// </summary>
        Default,

        /// <summary>
        /// Does not apply the view and projection matrices. The output geometry will occupy
        /// the range -1 to 1 in both dimensions
        /// </summary>
        Projection,

        /// <summary>
        /// Does not apply the view and projection matrices. The position x, y coordinates are treated as
        /// screen coordinates. The screen will be scaled using the buffer resolution
        /// </summary>
        Screen,

        /// <summary>
        /// Maps the position x, y coordinates from screen space to normalized vector space.
        /// </summary>
        ScreenWithAspect
    }
}
