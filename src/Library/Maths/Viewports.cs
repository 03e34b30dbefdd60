/*
 * Builds SharpDX ViewportF values for graph nodes from separate numbers, from origin and size
 * vectors, or from a rectangle, with the depth range defaulting to 0 to 1 in all three forms.
 */
namespace SeldaVik.Library.Maths
{
    using System.Runtime.InteropServices;
	using SeldaVik.Core.Attributes;
	using SeldaVik.Runtime.Attributes;
    using S = SharpDX;

    //the actual node
    [FunctionLibrary("Viewport")]
    [ComVisible(false)]
    public static class Viewports
    {
        [Metadata("flt.library.maths.viewport.join", "Viewport", "Join",
            Author = "Seldavik",
            Help = "Creates a viewport")]
        [Slicewise(false)]
        [Operator(false)]
        public static S.ViewportF JoinViewport(float x, float y, float width = 1f, float height = 1f
                                               , float minimumDepth = 0f, float maximumDepth = 1f)
        {
            // With the defaults, only x and y need setting; x 0 and y 0 give a 1 by 1 viewport at
            // the origin with depth 0 to 1.
            return new S.ViewportF(x, y, width, height, minimumDepth, maximumDepth);
        }

        [Metadata("flt.library.maths.viewport.join2", "Viewport", "Join",
            SubCategory = "2d", Author = "Seldavik",
            Help = "Creates a viewport")]
        [Slicewise(false)]
        [Operator(false)]
        public static S.ViewportF JoinViewport(S.Vector2 origin, S.Vector2 size, float width = 1f, float height = 1f
                                               , float minimumDepth = 0f, float maximumDepth = 1f)
        {
            // Position comes from origin and extent from size, so origin (10, 20) and size (300,
            // 200) give a viewport 300 wide and 200 tall at 10, 20.
            return new S.ViewportF(origin.X, origin.Y, size.X, size.Y
                                   , minimumDepth, maximumDepth);
        }

        [Metadata("flt.library.maths.viewport.joinrect", "Viewport", "Join",
            SubCategory = "Rectangle", Author = "Seldavik",
            Help = "Creates a viewport")]
        [Slicewise(false)]
        [Operator(false)]
        public static S.ViewportF JoinViewport(S.RectangleF rectangle
                                               , float minimumDepth = 0f, float maximumDepth = 1f)
        {
            // The rectangle's X, Y, Width and Height map one to one onto the viewport.
            return new S.ViewportF(rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height
                                   , minimumDepth, maximumDepth);
        }
    }
}
