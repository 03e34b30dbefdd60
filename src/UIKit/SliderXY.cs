/*
 * SliderXY is a two-axis slider. A ValueDragController holds the normalized position in both
 * components, and one RangeController per axis maps it to user units, each defaulting to -1 to 1.
 * Mouse events go straight to the drag controller. Its ValueChanged event raises this control's
 * ValueChanged and then recomputes CursorPosition, with Y growing upward from the bottom edge. The
 * constructor installs a view, which View can replace with any non-null view.
 */
using System;
using SharpDX;
using System.Runtime.InteropServices;
using SeldaVik.Core.Input;
using SeldaVik.UIKit.Controllers;

namespace SeldaVik.UIKit
{
    [ComVisible(false)]
    public class SliderXY : SingleControlBase
    {
        #region Private Fields
        private IElementRenderView<SliderXY> view;

        private ValueDragController dragController;

        private RangeController rangeControllerX;
        private RangeController rangeControllerY;

        private Vector2 cursorPosition;

        #endregion

        #region Exposed Properties
        public int DigitCount { get; set; }

        public bool DrawLine { get; set; }

        public float CursorRadius { get; set; }

        public bool IsReadOnly
        {
            get { return !dragController.Enabled; }
            set { dragController.Enabled = !value; }
        }

        public Vector2 CursorPosition { get { return cursorPosition; } }

        public event SliderXYEventHandler ValueChanged;

        public Vector2 NormalizedValue
        {
            get { return dragController.Value; }
            set
            {
                dragController.Value = value;

                UpdateSlider();

            }
        }

        /// <summary>
        /// Changing the range does not touch the drag controller, so the normalized position and
        /// cursor stay put while Value reads back in the new range.
        /// </summary>
        public Vector2 MaxValue
        {
            get { return new Vector2(rangeControllerX.MaxValue, rangeControllerY.MaxValue); }
            set
            {
                rangeControllerX.MaxValue = value.X;
                rangeControllerY.MaxValue = value.Y;
            }
        }

        /// <summary>
        /// This follows the same rule as MaxValue.
        /// </summary>
        public Vector2 MinValue
        {
            get { return new Vector2(rangeControllerX.MinValue, rangeControllerY.MinValue); }
            set
            {
                rangeControllerX.MinValue = value.X;
                rangeControllerY.MinValue = value.Y;
            }
        }

        public ValueDragController DragController
        {
            get { return dragController; }
        }

        public IElementRenderView<SliderXY> View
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
        public SliderXY(string name, float x, float y, Vector2 defaultvalue)
        {
            this.Name = name;

            dragController = new ValueDragController();

            rangeControllerX = new RangeController();
            rangeControllerY = new RangeController();

            view = new SliderXYView(this);

            this.SetBounds(x, y, 100, 100);

            // The ranges are set before Value because its setter normalizes through them.
            rangeControllerX.MinValue = -1.0f;
            rangeControllerX.MaxValue = 1.0f;

            rangeControllerY.MinValue = -1.0f;
            rangeControllerY.MaxValue = 1.0f;

            // The drag handler is attached only at the end, so this initial write cannot raise
            // ValueChanged.
            this.Value = defaultvalue;

            this.DigitCount = 2;

            CursorRadius = 4;


            //bounds change occured , but in constructor, so update slider
            UpdateSlider();

            dragController.ValueChanged +=
                new EventHandler(DragController_ValueChanged);

        }

        #endregion

        #region Overridden Functions

        /// <summary>
        /// Subscribers run before UpdateSlider, so a ValueChanged handler that reads CursorPosition
        /// still sees the previous position.
        /// </summary>
        private void DragController_ValueChanged(object sender, EventArgs e)
        {

            if (this.ValueChanged != null)
            {
                this.ValueChanged(this, new ControlEventArgs<SliderXY>(this));
            }

            UpdateSlider();
        }

        protected override void OnBoundsChanged()
        {
            dragController.DragBounds = Bounds;

            UpdateSlider();
        }
        #endregion


        #region Slider Specific functions
        /// <summary>
        /// The setter compares in range units and leaves the drag controller alone when nothing
        /// changed. On a change it updates the cursor itself.
        /// </summary>
        public Vector2 Value
        {
            get
            {
                //now map to max
                return new Vector2(rangeControllerX.GetValue(this.dragController.Value.X),
                    rangeControllerY.GetValue(this.dragController.Value.Y));
            }
            set
            {
                if (this.Value != value)
                {

                    dragController.Value = new Vector2(
                        rangeControllerX.GetNormalizedValue(value.X),
                        rangeControllerY.GetNormalizedValue(value.Y));

                    UpdateSlider();
                }
            }
        }

        #endregion

        /// <summary>
        /// For example, with Bounds at (10, 20) sized 100 by 100 and normalized (0.25, 0.5), the
        /// cursor is at (35, 70): 10 + 25 across, and 120 - 50 up from the bottom edge.
        /// </summary>
        private void UpdateSlider()
        {
            var pt = NormalizedValue;

            cursorPosition.X = Bounds.Left + pt.X * Bounds.Width;

            cursorPosition.Y = Bounds.Bottom - pt.Y * Bounds.Height;
        }

        #region mouse handling

        /// <summary>
        /// Unlike SliderBase, no mouse capture is taken here; each mouse event is passed to the
        /// drag controller as it arrives.
        /// </summary>
        public override void MouseDown(MouseStateEventArgs args)
        {

            dragController.OnMouseDown(args);
        }



        public override void MouseUp(MouseStateEventArgs args)
        {

            dragController.OnMouseUp(args);

        }

        public override void MouseMove(MouseStateEventArgs args)
        {

            dragController.OnMouseMove(args);

        }




        #endregion

        protected override void OnDraw(IFlareUIRenderer renderer)
        {
            view.Draw(renderer);
        }
    }

}
