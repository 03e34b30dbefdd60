using SeldaVik.Hud.Base.Layout;
using SharpDX;
using SharpDX.DirectWrite;
using System;
using SeldaVik.UIKit.D2D;

namespace SeldaVik.UIKit
{
    /// <summary>
    /// Popup text
    /// </summary>
    /// <see cref="T:SeldaVik.UIKit.ElementBase"/>
    /// <see cref="T:System.IDisposable"/>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class ToolTip : SingleControlBase, IDisposable
    {
        private TextLayout textlayout;
        private RectangleF textRect;

        public bool Centered { get; set; }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="T:SeldaVik.UIKit.ToolTip"/> class.
        /// </summary>
        /// <param name="position">
        /// The position of the tooltip.
        /// </param>
        /// <param name="padding">
        /// The padding around the text.
        /// </param>
        /// <param name="maxWidth">
        /// The max width for the tooltip.
        /// </param>
        /// <param name="text">
        /// The text.
        /// </param>
        public ToolTip(Vector2 position, float padding, float maxWidth, string text)
        {
            // Height is effectively unbounded so the layout wraps only on maxWidth and reports its
            // natural height.
            var bounds = new RectangleF(0, 0, maxWidth, 5000000f);
            textlayout = InteractionContext.TextProvider.GetTextLayout(text, ref bounds, Alignment.MiddleCenter);
            // Clamps the layout height to the measured text plus padding on both sides.
            textlayout.MaxHeight = textlayout.Metrics.Height + padding * 2;
            textRect = new RectangleF(position.X, position.Y, textlayout.Metrics.Width, textlayout.Metrics.Height);

            // set background
            var r = new RectangleF(position.X - padding, position.Y - padding, textlayout.Metrics.Width + (padding * 2), textlayout.Metrics.Height + (padding * 4));
            Bounds = r;
        }

        protected override void OnDraw(IFlareUIRenderer renderer)
        {
            RectangleF r = Bounds;
            // This cast throws if the renderer is not the Direct2D implementation.
            FlareD2DRenderer renderer2d = (FlareD2DRenderer)renderer;

            renderer.FillRectangle(r, eCustomBrush.WidgetBackground);
            renderer.DrawRectangle(r, eCustomBrush.WidgetInvertedText);
            renderer2d.DrawTextLayout(textRect.TopLeft, textlayout, eCustomBrush.WidgetText);
        }

        #region IDisposable Implementation
        public void Dispose()
        {
            if (textlayout != null)
            {
                textlayout.Dispose();
                textlayout = null;
            }
        }
        #endregion
    }
}
