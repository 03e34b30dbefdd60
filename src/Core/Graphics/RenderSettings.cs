namespace SeldaVik.Core.Graphics
{
    /// <summary>
    /// Size of the render viewport and additional data about the render
    /// </summary>
    public class RenderSettings
    {
        public int RenderWidth;
        public int RenderHeight;

        public Camera Camera { get { return camera; } set { camera = value; } }
        /// <summary>
        /// Each instance gets its own Camera rather than the shared Camera.Default.
        /// </summary>
        Camera camera = new Camera();
    }
}
