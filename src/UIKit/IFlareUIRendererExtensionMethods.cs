/*
 * Turns a brush name, a colour or a width into the options struct that the renderer's ref
 * overloads take, then makes that call. A brush name sets BrushKind.Preset or leaves
 * UseCustomColor false, a colour sets BrushKind.Color or UseCustomColor true, and a width turns on
 * UseCustomWidth. Fills and text layouts use FillShapeOptions, outlines and lines
 * DrawShapeOptions, plain text DrawTextOptions.
 */
using SharpDX;
using SharpDX.DirectWrite;
using SeldaVik.Hud.Base.Layout;
using Ellipse = SharpDX.Direct2D1.Ellipse;

namespace SeldaVik.UIKit
{
    /// <summary>
    /// Shorthands that build the shape options for one theme brush or one colour.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class IFlareUIRendererExtensionMethods
    {
        public static void FillRectangle(this IFlareUIRenderer renderer, RectangleF rectangle, eCustomBrush brush)
        {
            // Preset leaves UseCustomColor false, so the renderer takes FillBrush.
            var options = FillShapeOptions.Preset(brush);
            renderer.FillRectangle(ref rectangle, ref options);
        }

        public static void FillRectangle(this IFlareUIRenderer renderer, RectangleF rectangle, Color4 color)
        {
            // UseCustomColor must be set, or CustomFillColor would be ignored in favour of
            // FillBrush.
            var options = new FillShapeOptions { UseCustomColor = true, CustomFillColor = color };
            renderer.FillRectangle(ref rectangle, ref options);
        }

        /// <summary>
        /// Without a width the style's border width is used.
        /// </summary>
        public static void DrawRectangle(this IFlareUIRenderer renderer, RectangleF rectangle, eCustomBrush brush)
        {
            // UseCustomWidth stays false, so BorderWidth is left at zero and not used.
            var options = new DrawShapeOptions { BrushKind = BrushKind.Preset, FillBrush = brush };
            renderer.DrawRectangle(ref rectangle, ref options);
        }

        public static void DrawRectangle(this IFlareUIRenderer renderer, RectangleF rectangle, eCustomBrush brush, float width)
        {
            // A width takes effect only together with UseCustomWidth.
            var options = new DrawShapeOptions { BrushKind = BrushKind.Preset, FillBrush = brush, UseCustomWidth = true, BorderWidth = width };
            renderer.DrawRectangle(ref rectangle, ref options);
        }

        public static void FillEllipse(this IFlareUIRenderer renderer, Ellipse ellipse, eCustomBrush brush)
        {
            // Same preset fill as FillRectangle with a brush, applied to an ellipse.
            var options = FillShapeOptions.Preset(brush);
            renderer.FillEllipse(ref ellipse, ref options);
        }

        public static void FillEllipse(this IFlareUIRenderer renderer, Ellipse ellipse, Color4 color)
        {
            var options = new FillShapeOptions { UseCustomColor = true, CustomFillColor = color };
            renderer.FillEllipse(ref ellipse, ref options);
        }

        public static void DrawEllipse(this IFlareUIRenderer renderer, Ellipse ellipse, Color4 color, float width)
        {
            // BrushKind.Color makes the outline use CustomFillColor instead of a theme brush.
            var options = new DrawShapeOptions { BrushKind = BrushKind.Color, CustomFillColor = color, UseCustomWidth = true, BorderWidth = width };
            renderer.DrawEllipse(ref ellipse, ref options);
        }

        public static void DrawLine(this IFlareUIRenderer renderer, Vector2 from, Vector2 to, eCustomBrush brush)
        {
            // No width is set, so the line is drawn with the width the renderer uses when
            // UseCustomWidth is false.
            var options = new DrawShapeOptions { BrushKind = BrushKind.Preset, FillBrush = brush };
            renderer.DrawLine(from, to, ref options);
        }

        public static void DrawLine(this IFlareUIRenderer renderer, Vector2 from, Vector2 to, Color4 color, float width)
        {
            // Both the colour and the width come from the caller.
            var options = new DrawShapeOptions { BrushKind = BrushKind.Color, CustomFillColor = color, UseCustomWidth = true, BorderWidth = width };
            renderer.DrawLine(from, to, ref options);
        }

        public static void DrawLine(this IFlareUIRenderer renderer, float x1, float y1, float x2, float y2, eCustomBrush brush)
        {
            // Forwards to the Vector2 overload with a brush, so it builds the same options.
            renderer.DrawLine(new Vector2(x1, y1), new Vector2(x2, y2), brush);
        }

        public static void DrawLine(this IFlareUIRenderer renderer, float x1, float y1, float x2, float y2, eCustomBrush brush, float width)
        {
            // Same options as the Vector2 overload with a brush and width, built here directly.
            var options = new DrawShapeOptions { BrushKind = BrushKind.Preset, FillBrush = brush, UseCustomWidth = true, BorderWidth = width };
            renderer.DrawLine(new Vector2(x1, y1), new Vector2(x2, y2), ref options);
        }

        public static void DrawText(this IFlareUIRenderer renderer, string text, RectangleF rectangle, Alignment alignment, eCustomBrush brush)
        {
            // Preset makes the text use FillBrush instead of the theme text brush.
            var options = new DrawTextOptions { BrushKind = BrushKind.Preset, FillBrush = brush };
            renderer.DrawText(text, ref rectangle, ref options, alignment);
        }

        public static void DrawText(this IFlareUIRenderer renderer, string text, RectangleF rectangle, Alignment alignment, Color4 color)
        {
            // BrushKind.Color makes the text use CustomFillColor.
            var options = new DrawTextOptions { BrushKind = BrushKind.Color, CustomFillColor = color };
            renderer.DrawText(text, ref rectangle, ref options, alignment);
        }

        public static void DrawTextLayout(this IFlareUIRenderer renderer, Vector2 origin, TextLayout textLayout, eCustomBrush brush)
        {
            // Text layouts take FillShapeOptions, so the brush is chosen as for a filled shape.
            var options = FillShapeOptions.Preset(brush);
            renderer.DrawTextLayout(origin, textLayout, ref options);
        }

        public static void DrawTextLayout(this IFlareUIRenderer renderer, Vector2 origin, TextLayout textLayout, Color4 color)
        {
            // UseCustomColor is needed for the layout to take the given colour.
            var options = new FillShapeOptions { UseCustomColor = true, CustomFillColor = color };
            renderer.DrawTextLayout(origin, textLayout, ref options);
        }

        /// <summary>
        /// Draws the text left aligned with the characters of range underlined.
        /// </summary>
        public static void DrawTextUnderLine(this IFlareUIRenderer renderer, string text, RectangleF rectangle, TextRange range, eCustomBrush brush)
        {
            // The callback underlines the range on the layout built for the text, and the brush is
            // passed on to DrawFormattedText.
            renderer.DrawFormattedText(text, rectangle, Alignment.MiddleLeft, layout => layout.SetUnderline(true, range), brush);
        }
    }
}
