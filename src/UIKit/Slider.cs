/*
 * Slider extends SliderBase with padding insets, a horizontal or vertical orientation, a
 * replaceable render view and a cached DirectWrite text layout of the current value. Value changes
 * reported by the base class arrive in OnValueChanged, which rebuilds the cached text and then
 * raises ValueChanged. OnDraw hands the renderer to the view. MaxWidth and MaxHeight put limits on
 * the cached layout and are remembered, so each rebuilt layout gets them again.
 */
using System;
using SharpDX;
using System.Runtime.InteropServices;
using SeldaVik.Core.Input;
using SharpDX.DirectWrite;
using SeldaVik.UIKit.Controllers;
using SeldaVik.Core.Maths;

namespace SeldaVik.UIKit
{
    /// <summary>
    /// 
    /// Padding borders fit into the borders
    /// 
    /// +-------LeftPadding---------+
    /// |   +-- Top Padding ---+    |
    /// |   |                  |    |
    /// |   +--------+   +-----+    |
    /// |   | Slider |   |Value|    |
    /// |   +--------+   +-----+    |
    /// |   |                  |    |
    /// |   +---Bottom Padding-+    |
    /// +---------------------------+
    /// 
    /// </summary>
    [ComVisible(false)]
    public class Slider : SliderBase
    {
        #region private Fileds

        //figure out inner bounds
        //boundsLeft => Bounds.Left+ Padding.Left   ;   BoundsRight  => Bounds.Right - Padding.Right

        private RectangleF paddingRect;
        private Hud.Base.Layout.Orientation orientation;
        private IElementRenderView<Slider> view;
        /// <summary>
        /// This layout is owned here and disposed before each rebuild in OnValueChanged. It is
        /// built only while ShowValue is true.
        /// </summary>
        private TextLayout textCache;
        /// <summary>
        /// Zero means no limit was stored. A nonzero value is copied onto every newly built text
        /// layout.
        /// </summary>
        private float maxWidth;
        private float maxHeight;

        #endregion

        #region Exposed Properties

        public event SliderEventHandler ValueChanged;

        public RectangleF PaddingRectangle
        {
            get { return paddingRect; }
            set
            {
                paddingRect = value;
            }
        }

        public float SliderWidth { get; set; }

        public bool ShowActiveArea { get; set; }

        /// <summary>
        /// Left and Top move in by the padding rectangle's Left and Top, and Bottom and Right move
        /// in by its Bottom and Right. Bounds itself is untouched because inner is a copy of the
        /// struct.
        /// </summary>
        public RectangleF InnerBounds
        {
            get
            {
                var inner = this.Bounds;

                inner.Left += paddingRect.Left;
                inner.Top += paddingRect.Top;
                inner.Bottom -= paddingRect.Bottom;
                inner.Right -= paddingRect.Right;

                return inner;
            }

        }

        /// <summary>
        /// On an actual change, the current height and width are passed to Resize in swapped order,
        /// so a 120 by 20 slider asks for 20 by 120. VerticalDrag then makes the base class read
        /// the drag's Y axis.
        /// </summary>
        public Hud.Base.Layout.Orientation Orientation
        {
            get { return orientation; }
            set
            {
                if (orientation != value)
                {
                    orientation = value;

                    this.Resize(this.Bounds.Height, this.Bounds.Width);

                    VerticalDrag = (orientation == Hud.Base.Layout.Orientation.Vertical);
                }

            }
        }

        public IElementRenderView<Slider> View
        {
            get { return view; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("View");
                }

                this.view = value;
            }
        }
        #endregion

        #region constructor
        /// <summary>
        /// This overload uses a fixed 120 by 20 size at (x, y). defaultvalue becomes the normalized
        /// drag position, not a value in range units.
        /// </summary>
        public Slider(string name, float x, float y, float defaultvalue)
            : this(name, new RectangleF(x, y, 120, 20), defaultvalue)
        {

        }

        public Slider(string name, RectangleF bounds, float defaultvalue)
            :base(name, bounds, defaultvalue)
        {
            this.Orientation = Hud.Base.Layout.Orientation.Horizontal;
            this.view = new SliderView(this);
            ShowActiveArea = true;
            SliderWidth = 0;

            // This builds the initial value text, which the base constructor does not do.
            // ValueChanged cannot have subscribers yet.
            this.OnValueChanged();

        }

        #endregion

        #region Overridden Functions

        protected override void OnValueChanged()
        {
            if (ShowValue)
            {
                if (textCache != null)
                {
                    textCache.Dispose();
                    textCache = null;
                }

                // The value is rounded to DigitCount places before formatting in the current
                // culture; for example, 0.4567 with the default 2 becomes 0.46. A DigitCount
                // outside 0 to 15 makes Math.Round throw.
                var value = Convert.ToSingle(Math.Round(Value, DigitCount));

                var box = this.Bounds;

                textCache = InteractionContext.TextProvider.GetTextLayout(value.ToString(), ref box, Hud.Base.Layout.Alignment.MiddleCenter);
                // A limit set through MaxWidth or MaxHeight carries over to the new layout.
                if (maxWidth != 0) textCache.MaxWidth = maxWidth;
                if (maxHeight != 0) textCache.MaxHeight = maxHeight;
            }

            if (this.ValueChanged != null)
            {
                this.ValueChanged(this, new ControlEventArgs<Slider>(this));
            }

        }

        /// <summary>
        /// Only view draws. Base OnDraw is not called, so a view attached through AttachSliderView
        /// is not drawn for a Slider.
        /// </summary>
        protected override void OnDraw(IFlareUIRenderer renderer)
        {
            if (view != null)
                view.Draw(renderer);
        }

        public TextLayout CachedText
        {
            get { return textCache; }
        }

        /// <summary>
        /// This property is write-only. A new value is stored and applied only when it differs and
        /// a cached layout exists; otherwise it is dropped.
        /// </summary>
        public float MaxWidth
        {
            set
            {
                if (maxWidth != value && textCache != null)
                {
                    textCache.MaxWidth = value;
                    maxWidth = value;
                }
            }
        }

        /// <summary>
        /// This follows the same rule as MaxWidth, applied to the height limit.
        /// </summary>
        public float MaxHeight
        {
            set
            {
                if (maxHeight != value && textCache != null)
                {
                    textCache.MaxHeight = value;
                    maxHeight = value;
                }
            }
        }
        #endregion





    }

}
