/*
 * HUD drawing surface: fills and outlines rectangles and ellipses, draws cached geometry, lines
 * and text, all under a stack of pushed transforms.
 */
using SeldaVik.Hud.Base.Appearance;
using SeldaVik.Hud.Base.Shapes;
using SeldaVik.Hud.Base.Text;
using SharpDX;
using System.Runtime.InteropServices;

namespace SeldaVik.Hud.Base.Rendering
{

    [ComVisible(false)] // not visible to COM components
    public interface IHudRenderer
    {
        /// <summary>
        /// Shape options are passed by ref, so the struct is not copied on each call.
        /// </summary>
        void FillRectangles(RectangleF[] rectangles, ref FillShapeOptions options);
        void DrawRectangles(RectangleF[] rectangles, ref DrawShapeOptions options);
        /// <summary>
        /// Ellipses to fill are given as rectangles, while DrawEllipses takes Ellipse values.
        /// </summary>
        void FillEllipses(RectangleF[] rectangles, ref FillShapeOptions options);
        void DrawEllipses(Ellipse[] ellipses, ref DrawShapeOptions options);

        void DrawCachedGeometry(ICachedGeometry geometry, ref DrawShapeOptions options);

        void DrawLine(ref Vector2 from, ref Vector2 to, ref DrawShapeOptions options);


        /// <summary>
        /// Each push takes a matrix and a Relative or Absolute mode; PopTransform takes no
        /// argument, so it removes the most recent push.
        /// </summary>
        void PushTransform(ref Matrix3x2 transformation, TransformMode transformMode);

        void DrawTextPresenter(TextPresenter textPresenter);

        void PopTransform();
    }
}
