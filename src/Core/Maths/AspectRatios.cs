using SharpDX;

namespace SeldaVik.Core.Maths
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class AspectRatios
    {
        /// <summary>
        /// The largest rectangle with the aspect ratio of content that fits in target, centered in
        /// it; for example 200x100 content in a 100x100 target gives 100x50 at (0, 25).
        /// </summary>
        public static RectangleF FitRectangle(Size2 content, Size2 target)
        {
            float scale = System.Math.Min((float)target.Width / content.Width, (float)target.Height / content.Height);
            float width = content.Width * scale, height = content.Height * scale;
            return new RectangleF(0.5f * (target.Width - width), 0.5f * (target.Height - height), width, height);
        }
    }
}
