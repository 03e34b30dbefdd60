using System;
using SharpDX;
using System.Windows.Forms;
using SeldaVik.Core.Input;
using SeldaVik.Hud.Base.Layout;

namespace SeldaVik.UIKit
{
    /// <summary>
    /// Button provider that provides a invert view
    /// </summary>
    public class BangButtonInvertView : IElementRenderView<BangButton> 
    {
        private readonly BangButton control;

        /// <summary>
        /// Constructs a new <see cref="BangButtonInvertView"/> view
        /// </summary>
        /// <param name="control">Target control</param>
        public BangButtonInvertView(BangButton control)
        {
            if (control == null)
            {
                throw new ArgumentNullException("control");
            }

            this.control = control;
        }

        #region IElementRenderView<BangButton> Members

        /// <summary>
        /// Draws the button using the specified renderer handler.
        /// </summary>
        /// <param name="renderer">Target renderer</param>
        public void Draw(IFlareUIRenderer renderer)
        {
            if (control.IsVisible)
            {
                var bounds = control.Bounds;
                // A light fill with the name in the background brush gives the inverted look.
                var brushMode = eCustomBrush.WidgetBackgroundLight;
                // Active takes priority over hover in every bang view.
                if (control.IsActive)
                {
                    brushMode = eCustomBrush.WidgetForeground;
                }
                else if (control.IsHover)
                {
                    brushMode = eCustomBrush.WidgetHover;
                }
                renderer.FillRectangle(bounds, brushMode);

                if (control.ShowName)
                {
                    // Names that are only whitespace are not drawn.
                    if (control.Name != null && control.Name.Trim().Length > 0)
                    {
                        renderer.DrawText(control.Name, bounds, Alignment.MiddleCenter, eCustomBrush.WidgetBackground);
                    }
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// Represents a render view for a bang button
    /// </summary>
    public class BangButtonDownView : IElementRenderView<BangButton>
    {
        private readonly BangButton control;

        /// <summary>
        /// Gets or sets how big the arrow of the icon is
        /// </summary>
        public float Size = 2f;

        /// <summary>
        /// True for drawing borders
        /// </summary>
        public bool DrawBorders = true;

        /// <summary>
        /// Icon color
        /// </summary>
        public Color4 IconColor = Color4.Black;

        /// <summary>
        /// Constructs a new <see cref="BangButtonDownView"/> button
        /// </summary>
        /// <param name="control">Target control</param>
        public BangButtonDownView(BangButton control)
        {
            if (control == null)
            {
                throw new ArgumentNullException("control");
            }

            this.control = control;
        }

        #region IElementRenderView<BangButton> Members

        /// <summary>
        /// Draws the button using the specified renderer handler.
        /// </summary>
        /// <param name="renderer">Target renderer</param>
        public void Draw(IFlareUIRenderer renderer)
        {
            if (control.IsVisible)
            {
                var bounds = control.Bounds;

                var brushMode = eCustomBrush.WidgetBackground;
                if (control.IsActive)
                {
                    brushMode = eCustomBrush.WidgetForeground;
                }
                else if (control.IsHover)
                {
                    brushMode = eCustomBrush.WidgetHover;
                }
                renderer.FillRectangle(bounds, brushMode);

                if (DrawBorders)
                {
                    renderer.DrawRectangle(bounds, eCustomBrush.WidgetBorder);
                }

                // Draw the triangle arrow
                var linePoints = new[] {
                    new Vector2(bounds.Center.X, bounds.Bottom-Size),
                    new Vector2(bounds.Right-Size, bounds.Top+Size),
                    new Vector2(bounds.Left + Size, bounds.Top+Size)
                    };
                // Triangle pointing down, each vertex inset by Size. Example: bounds (0,0)-(20,20)
                // with Size 2 gives (10,18), (18,2) and (2,2).
                renderer.FillLinePath(linePoints, IconColor, true);
            }

        }
        #endregion
    }

    /// <summary>
    /// Represents a render view for a bang button
    /// </summary>
    public class BangButtonStopView : IElementRenderView<BangButton>
    {
        private readonly BangButton control;

        /// <summary>
        /// Gets or sets the padding of the stop icon
        /// </summary>
        public RectangleF IconPadding = new RectangleF(3, 3, 0, 0);

        /// <summary>
        /// Gets or sets the icon color
        /// </summary>
        public Color4 IconColor = Color4.Black;

        /// <summary>
        /// Constructs a new <see cref="BangButtonStopView"/> button
        /// </summary>
        /// <param name="control">Target control</param>
        public BangButtonStopView(BangButton control)
        {
            if (control == null)
            {
                throw new ArgumentNullException("control");
            }

            this.control = control;
        }

        #region IElementRenderView<BangButton> Members

        /// <summary>
        /// Draws the button using the specified renderer handler.
        /// </summary>
        /// <param name="renderer">Target renderer</param>
        public void Draw(IFlareUIRenderer renderer)
        {
            if (control.IsVisible)
            {
                var bounds = control.Bounds;

                var brushMode = eCustomBrush.WidgetBackground;
                if (control.IsActive)
                {
                    brushMode = eCustomBrush.WidgetForeground;
                }
                else if (control.IsHover)
                {
                    brushMode = eCustomBrush.WidgetHover;
                }
                renderer.FillRectangle(bounds, brushMode);
                renderer.DrawRectangle(bounds, eCustomBrush.WidgetBorder);


                // Draw the stop
                var padBounds = bounds;
                // Each side of IconPadding insets the matching side of the bounds. The stop square
                // is the area that remains.
                padBounds.Left += IconPadding.Left;
                padBounds.Top += IconPadding.Top;
                padBounds.Bottom -= IconPadding.Bottom;
                padBounds.Right -= IconPadding.Right;

                renderer.FillRectangle(padBounds, IconColor);
            }
        }
        #endregion

    }

    /// <summary>
    /// Represents a render view for a bang button
    /// </summary>
    public class BangButtonPlayView : IElementRenderView<BangButton>
    {
        private readonly BangButton control;

        /// <summary>
        /// Gets or sets how big the arrow of the icon is
        /// </summary>
        public float Size = 3f;

        /// <summary>
        /// Icon color
        /// </summary>
        public Color4 IconColor = Color4.Black;

        /// <summary>
        /// Constructs a new <see cref="BangButtonPlayView"/> button
        /// </summary>
        /// <param name="control">Target control</param>
        public BangButtonPlayView(BangButton control)
        {
            if (control == null)
            {
                throw new ArgumentNullException("control");
            }

            this.control = control;
        }

        #region IElementRenderView<BangButton> Members

        /// <summary>
        /// Draws the button using the specified renderer handler.
        /// </summary>
        /// <param name="renderer">Target renderer</param>
        public void Draw(IFlareUIRenderer renderer)
        {
            if (control.IsVisible)
            {
                var bounds = control.Bounds;

                var brushMode = eCustomBrush.WidgetBackground;
                if (control.IsActive)
                {
                    brushMode = eCustomBrush.WidgetForeground;
                }
                else if (control.IsHover)
                {
                    brushMode = eCustomBrush.WidgetHover;
                }
                renderer.FillRectangle(bounds, brushMode);
                renderer.DrawRectangle(bounds, eCustomBrush.WidgetBorder);

                // Draw the triangle
                var linePoints = new[] {
                    new Vector2(bounds.Right-Size, bounds.Center.Y),
                    new Vector2(bounds.Left+Size, bounds.Top + Size),
                    new Vector2(bounds.Left + Size, bounds.Bottom-Size)
                    };
                // Triangle pointing right, each vertex inset by Size. Example: bounds
                // (0,0)-(20,20) with Size 3 gives (17,10), (3,3) and (3,17).
                renderer.FillLinePath(linePoints, IconColor, true);
            }
        }
        #endregion
    }
}
