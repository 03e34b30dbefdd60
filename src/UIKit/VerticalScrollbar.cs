/*
 * A vertical scroll bar for content taller than the bar itself. scrollValue is the content offset
 * in pixels, kept between 0 and ControlHeight minus the visible height. The "+" and "-" buttons,
 * the wheel, thumb dragging and the ScrollValue setter each change the offset, clamp it, recompute
 * the thumb and raise ScrollChanged. A drag holds the shared mouse capture from the press on the
 * thumb until MouseUp.
 */
using System;
using SharpDX;
using SeldaVik.Core.Input;

namespace SeldaVik.UIKit
{
    /// <summary>
    /// Vertical scroll-bar
    /// </summary>
    /// <see cref="T:SeldaVik.UIKit.Control"/>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class VerticalScrollbar : SingleControlBase
    {
        private BangButton up;
        private BangButton down;
        private RectangleF scrollBackground;
        private RectangleF scrollRectangle;
        private int controlHeight;
        /// <summary>
        /// Smallest thumb height in pixels, so very long content still leaves a thumb that can be
        /// grabbed.
        /// </summary>
        private int minimumSliderSize = 5;
        /// <summary>
        /// Horizontal inset of the thumb inside the track; it also counts toward the height
        /// reserved for the buttons.
        /// </summary>
        private int innerSpacing = 5;
        private int step = 30;
        private float scrollValue;
        private bool isHoverInner;
        private Vector2 dragOrigin;

        public ScrollbarVisibility Visibility { get; set; }

        public RectangleF ScrollRectangelBounds 
        {get { return scrollRectangle; } }

        public event EventHandler ScrollChanged;

        public int Step
        {
            get { return step; }
            set
            {
                // Step is the amount added or removed per button click and per wheel notch, so it
                // must be at least 1.
                if (value < 1)
                {
                    throw new ArgumentOutOfRangeException("buttonStep", "Must be greater than 0");
                }

                step = value;
            }
        }

        public int InnerSpacing
        {
            get
            {
                return innerSpacing;
            }
            set
            {
                if (innerSpacing != value)
                {
                    innerSpacing = value;
                    UpdateSlider();
                }
            }
        }

        public int MinimumSliderSize
        {
            get { return minimumSliderSize; }
            set
            {
                if (minimumSliderSize != value)
                {
                    minimumSliderSize = value;
                    UpdateSlider();
                }
            }
        }

        public int ControlHeight
        {
            get { return controlHeight; }
            set
            {
                if (controlHeight != value)
                {
                    controlHeight = value;
                    UpdateSlider();
                }
            }
        }

        private void UpdateSlider()
        {
            // A zero content height is raised to 1, so the ratio below never divides by zero.
            if (controlHeight == 0)
            {
                controlHeight = 1;
            }

            var bounds = Bounds;
            // For bounds 20 wide and 200 high with innerSpacing 5, the reserved height is (20 + 5)
            // * 2 = 50, which leaves 150 for the thumb to travel.
            float regionHeight = (bounds.Width + innerSpacing) * 2;
            float scrollMaxHeight = bounds.Height - regionHeight;
            if (bounds.Height > controlHeight)
            {
                scrollRectangle = new RectangleF(bounds.X + innerSpacing, up.Bounds.Height, bounds.Width - innerSpacing * 2, scrollMaxHeight);
            }
            else
            {
                // Continuing with ControlHeight 400, the thumb is 200 / 400 * 150 = 75 high, and
                // never less than minimumSliderSize.
                int scrollHeight = (int)((bounds.Height / controlHeight) * scrollMaxHeight);
                scrollHeight = System.Math.Max(scrollHeight, minimumSliderSize);

                // With scrollValue 100 the fraction is 100 / (400 - 200) = 0.5 of the free 150 -
                // 75 = 75, so the thumb sits 37.5 below the up button's height.
                float scrollNormalized = (scrollValue / (ControlHeight - bounds.Height));
                float scrollRemainder = scrollMaxHeight - scrollHeight;
                float scrollPosition = scrollNormalized * scrollRemainder;
                scrollRectangle = new RectangleF(bounds.X + innerSpacing, up.Bounds.Height + scrollPosition, bounds.Width - innerSpacing * 2, scrollHeight);
            }
        }

        public VerticalScrollbar(string name, int x, int y)
            : base()
        {
            // The buttons are created before SetBounds at the end, so they already exist when
            // OnBoundsChanged and UpdateSlider read them.
            BangButton buttonUp = new BangButton("+");
            BangButton buttonDown = new BangButton("-");

            buttonUp.ShowName = true;
            buttonDown.ShowName = true;

            BangButtonInvertView viewUp = new BangButtonInvertView(buttonUp);
            BangButtonInvertView viewDown = new BangButtonInvertView(buttonDown);

            buttonUp.View = viewUp;
            buttonDown.View = viewDown;

            up = buttonUp;
            down = buttonDown;

            buttonUp.Clicked += Up_ValueChanged;
            buttonDown.Clicked += Down_ValueChanged;

            controlHeight = 200;

            this.SetBounds(x, y, 20, 200);
        }

        private void Down_ValueChanged(object source, EventArgs args)
        {
            scrollValue += step;
            ClampScroll();
            UpdateSlider();

            if (ScrollChanged != null)
            {
                ScrollChanged(this, EventArgs.Empty);
            }
        }

        private void Up_ValueChanged(object source, EventArgs args)
        {
            scrollValue -= step;
            ClampScroll();
            UpdateSlider();

            if (ScrollChanged != null)
            {
                ScrollChanged(this, EventArgs.Empty);
            }
        }

        protected override void OnBoundsChanged()
        {
            var bounds = Bounds;
            // The buttons become squares as wide as the bar, one at the top and one at the bottom,
            // with the track between them; a 20 by 200 bar puts the track at y 20 with height 160
            // and the down button at y 180.
            up.Resize(bounds.Width, bounds.Width);
            down.Resize(bounds.Width, bounds.Width);

            scrollBackground = new RectangleF(bounds.X, bounds.Width, bounds.Width, bounds.Height - bounds.Width * 2);

            UpdateSlider();
            up.Move(bounds.X, 0);
            down.Move(bounds.X, bounds.Height - bounds.Width);
        }

        public override void MouseDown(MouseStateEventArgs args)
        {
            base.MouseDown(args);
            if (!IsVisible)
            {
                return;
            }

            // A press on either button is forwarded to it and stops here, so it never starts a
            // drag.
            if (up.CheckHit(args.X, args.Y))
            {
                up.MouseDown(args);
                return;
            }
            if (down.CheckHit(args.X, args.Y))
            {
                down.MouseDown(args);
                return;
            }
            if (scrollRectangle.Contains(args.Position))
            {
                if (args.LeftButton)
                {
                    // A left press on the thumb records the absolute cursor position and takes the
                    // capture, and passes args so the capture also keeps the root offset.
                    dragOrigin = InteractionContext.Mouse.AbsolutePosition;
                    InteractionContext.Mouse.AcquireCapture(this, args);
                }
            }
        }

        public override void MouseMove(MouseStateEventArgs mouseState)
        {
            base.MouseMove(mouseState);
            // The delta is computed on every move but applied only while this bar holds the
            // capture with the left button down; with ControlHeight 400 and a 160 high track, a 10
            // pixel drag scrolls 25.
            var vDiff = InteractionContext.Mouse.AbsolutePosition.Y - dragOrigin.Y;

            // convert that to control's dimension
            vDiff *= (controlHeight / scrollBackground.Height);

            if (InteractionContext.Mouse.IsCaptured(this) && mouseState.LeftButton)
            {
                scrollValue += vDiff;
                ClampScroll();
                UpdateSlider();
                // Moving the origin to the current position makes the next move apply only the new
                // distance, not the total since the press.
                dragOrigin = InteractionContext.Mouse.AbsolutePosition;

                if (ScrollChanged != null)
                {
                    ScrollChanged(this, EventArgs.Empty);
                }
            }
            else
            {
                if (scrollRectangle.Contains(mouseState.Position))
                {
                    isHoverInner = true;
                    return;
                }

                isHoverInner = false;
            }
        }

        public override void MouseUp(MouseStateEventArgs mouseState)
        {
            base.MouseUp(mouseState);

            // Releases only a capture this bar owns, so a capture held by another element is left
            // alone.
            if (InteractionContext.Mouse.IsCaptured(this))
            {
                InteractionContext.Mouse.ReleaseCapture();
            }
        }

        public override bool IsVisible
        {
            get
            {
                if (Visibility == ScrollbarVisibility.Hidden)
                {
                    return false;
                }

                // Any visibility other than Hidden falls through to a size test: the bar shows
                // only while the content is taller than the bar.
                return ControlHeight > Bounds.Height;
            }
        }

        protected override void OnDraw(IFlareUIRenderer renderer)
        {
            if (!IsVisible)
            {
                return;
            }

            up.Draw(renderer);
            down.Draw(renderer);

            renderer.FillRectangle(scrollBackground, eCustomBrush.WidgetBackgroundLight);

            if (isHoverInner)
            {
                renderer.FillRectangle(scrollRectangle, eCustomBrush.WidgetHover);
            }
            else
            {
                renderer.FillRectangle(scrollRectangle, eCustomBrush.WidgetBackground);
            }
        }

        public void ApplyWheel(int wheel)
        {
            // Only the sign of the wheel value is used, so any nonzero amount moves exactly one
            // step; zero changes nothing but still raises ScrollChanged.
            scrollValue += (System.Math.Sign(wheel) * step);
            ClampScroll();

            UpdateSlider();
            if (ScrollChanged != null)
            {
                ScrollChanged(this, EventArgs.Empty);
            }
        }

        private void ClampScroll()
        {
            // The upper bound is applied first, so content shorter than the view gives a negative
            // limit that is then lifted to 0: for ControlHeight 150 and height 200, min gives -50
            // and max gives 0.
            scrollValue = System.Math.Min(scrollValue, ControlHeight - (int)Bounds.Height);
            scrollValue = System.Math.Max(0, scrollValue);
        }

        public int ScrollValue
        {
            get
            {
                // The offset is stored as a float because drag deltas are fractional, and it is
                // truncated toward zero here.
                return (int)scrollValue;
            }
            set
            {
                // ScrollChanged is raised even when the assigned value equals the current one.
                scrollValue = value;
                ClampScroll();

                UpdateSlider();
                if (ScrollChanged != null)
                {
                    ScrollChanged(this, EventArgs.Empty);
                }
            }
        }
    }
}
