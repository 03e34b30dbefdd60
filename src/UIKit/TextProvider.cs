/*
 * Wraps one DirectWrite factory to build text formats and layouts, measure strings and draw icon
 * glyphs. The default and icon formats are made lazily on first use and then reused. Layouts and
 * measurements are made fresh on each call.
 */
using System;
using SharpDX;
using SharpDX.Direct2D1;
using SharpDX.DirectWrite;
using SeldaVik.Hud.Base.Layout;
using SeldaVik.Hud.Base.Text;

namespace SeldaVik.UIKit
{
    /// <summary>
    /// Creates the DirectWrite text formats and layouts the controls draw and measure with.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class TextProvider
    {
        private const string DefaultFontName = "Segoe UI";
        private const float DefaultFontSize = 12f;
        private const string IconFontName = "FlareIcons";

        private readonly SharpDX.DirectWrite.Factory factory;
        private TextFormat defaultTextFormat;
        private TextFormat iconTextFormat;

        public TextProvider(SharpDX.DirectWrite.Factory factory)
        {
            if (factory == null)
            {
                throw new ArgumentNullException("factory");
            }
            this.factory = factory;
        }

        /// <summary>
        /// The shared format of all plain text; DrawText changes its alignment before each use.
        /// </summary>
        public TextFormat DefaultTextFormat
        {
            get
            {
                // Created on first read, not in the constructor. Every later read returns the same
                // object, so a change a caller makes to it, such as its alignment, carries over to
                // later users.
                if (defaultTextFormat == null)
                {
                    defaultTextFormat = CreateTextFormat(DefaultFontName, DefaultFontSize);
                }
                return defaultTextFormat;
            }
        }

        public TextFormat CreateTextFormat(string fontName, float fontSize)
        {
            return new TextFormat(factory, fontName, fontSize);
        }

        /// <summary>
        /// A layout of the text in the default format, sized to the rectangle.
        /// </summary>
        public TextLayout GetTextLayout(string text, ref RectangleF layoutRectangle, Alignment alignment)
        {
            return CreateTextLayout(text, DefaultTextFormat, ref layoutRectangle, alignment);
        }

        /// <summary>
        /// The provider keeps no reference to the layout it returns, so disposing it is left to the
        /// caller.
        /// </summary>
        public TextLayout CreateTextLayout(string text, TextFormat textFormat, ref RectangleF layoutRectangle, Alignment alignment)
        {
            // Null text gives an empty layout instead of failing. Only the rectangle's width and
            // height size the layout; its position is unused, and the ref argument is not changed.
            var textLayout = new TextLayout(factory, text ?? string.Empty, textFormat, layoutRectangle.Width, layoutRectangle.Height);
            textLayout.ApplyAlignment(alignment);
            return textLayout;
        }

        public Vector2 MeasureText(string text, TextFormat textFormat)
        {
            // An effectively unbounded box lets the text lay out at its natural size. Its metrics
            // then give the full width, trailing spaces included, and the height. The layout is
            // disposed before returning.
            using (var textLayout = new TextLayout(factory, text ?? string.Empty, textFormat, float.MaxValue, float.MaxValue))
            {
                var metrics = textLayout.Metrics;
                return new Vector2(metrics.WidthIncludingTrailingWhitespace, metrics.Height);
            }
        }

        public Vector2 MeasureText(string text, Alignment alignment)
        {
            return MeasureText(text, DefaultTextFormat);
        }

        /// <summary>
        /// Draws the characters of the icon font centred in the rectangle.
        /// </summary>
        public void DrawIcon(string text, RenderTarget renderTarget, Brush brush, ref RectangleF rectangle)
        {
            // The icon format is built once, centred both ways, and kept. It uses the same point
            // size as plain text.
            if (iconTextFormat == null)
            {
                iconTextFormat = CreateTextFormat(IconFontName, DefaultFontSize);
                iconTextFormat.ApplyAlignment(Alignment.MiddleCenter);
            }
            renderTarget.DrawText(text, iconTextFormat, rectangle, brush);
        }
    }
}
