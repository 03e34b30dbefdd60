/*
 * SliderBase is a one-axis slider that keeps its position as a normalized number in the X
 * component of a ValueDragController and maps it to user units through a RangeController. Mouse
 * events feed the drag controller while this control holds mouse capture. The controller's
 * ValueChanged event drives UpdateSlider and then the virtual OnValueChanged hook that subclasses
 * override. With DirectMode set, mouse movement instead writes Value from the pointer's offset
 * since the last press.
 */
using System;
using SharpDX;
using System.Runtime.InteropServices;
using SeldaVik.Core.Input;
using SeldaVik.UIKit.Controllers;
using SeldaVik.Core.Maths;

namespace SeldaVik.UIKit
{
    [ComVisible(false)]
    public class SliderBase : SingleControlBase
    {
        #region Private Fields

        /// <summary>
        /// When true, MouseMove bypasses the drag controller and computes Value from the offset
        /// between the pointer and origin.
        /// </summary>
        public bool DirectMode;

        private ValueDragController dragController;
        private RangeController rangeController;

        private RectangleF innerrect;

        private IElementRenderView<SliderBase> sliderView;

        #endregion

        #region Exposed Properties
        public bool ShowValue { get; set; }

        public int DigitCount { get; set; }


        public bool Enabled
        {
            get { return dragController.Enabled; }
            set { dragController.Enabled = value; }
        }


        public RangeController Range
        {
            get { return rangeController; }
        }

        public ValueDragController DragController
        {
            get { return dragController; }
        }

        public float NormalizedValue
        {
            get { return dragController.Value.X; }
            set
            {
                dragController.Value = new Vector2(value, 0);

                UpdateSlider();

            }
        }

        /// <summary>
        /// This property reads and writes in range units. The getter maps the normalized X through
        /// GetValue, and the setter converts back with GetNormalizedValue before storing.
        /// </summary>
        public float Value
        {
            get { return rangeController.GetValue(dragController.Value.X); }
            set
            {
                dragController.Value = new Vector2(rangeController.GetNormalizedValue(value), 0);

                UpdateSlider();
            }
        }

        private bool verticalDrag;
        /// <summary>
        /// This chooses which drag axis reaches the normalized value: the swizzle copies Y or X
        /// into X and sets Y to zero. Only an actual change installs a swizzle.
        /// </summary>
        public bool VerticalDrag
        {
            get { return verticalDrag; }
            set
            {
                if (verticalDrag != value)
                {
                    verticalDrag = value;

                    if (value)
                    {
                        dragController.CustomSwizzle = v => new Vector2(v.Y, 0);

                    }
                    else
                    {
                        dragController.CustomSwizzle = v => new Vector2(v.X, 0);
                    }
                }
            }
        }

        #endregion

        public void AttachSliderView(IElementRenderView<SliderBase> view)
        {
            this.sliderView = view;
        }


        protected virtual void OnValueChanged()
        {

        }

        #region constructor
        public SliderBase(string name, RectangleF bounds, float defaultvalue)
        {
            // Both controllers are created first because setting Bounds, UpdateSlider and Enabled
            // all dereference dragController.
            dragController = new ValueDragController();
            rangeController = new RangeController();

            this.Name = name;

            this.Bounds = bounds;
            this.DigitCount = 2;

            this.dragController.DragSpeed = new Vector2(1, 1);
            // defaultvalue is stored as the normalized position, bypassing the range controller.
            this.dragController.Value = new Vector2(defaultvalue, 0);
            // The handler is attached after the default value is written, so that write cannot
            // reach OnValueChanged.
            this.dragController.ValueChanged +=
                new EventHandler(DragController_ValueChanged);

            this.UpdateSlider();

            this.ShowValue = true;
            // verticalDrag already starts false, so this leaves CustomSwizzle as the drag
            // controller has it.
            this.VerticalDrag = false;
            this.Enabled = true;
            this.sliderView = null;

        }
        #endregion

        #region Overridden Functions
        protected override void OnBoundsChanged()
        {
            dragController.DragBounds = Bounds;

            UpdateSlider();
        }

        private void DragController_ValueChanged(object sender, EventArgs e)
        {
            UpdateSlider();

            this.OnValueChanged();
        }

        #endregion

        /// <summary>
        /// innerrect is Bounds cut to the filled fraction. For example, with Left 10, Width 120 and
        /// normalized 0.25, Right becomes 10 + 0.25 * 120 = 40.
        /// </summary>
        private void UpdateSlider()
        {
            innerrect = Bounds;
            innerrect.Right = innerrect.Left + dragController.Value.X * Bounds.Width;

        }
        #region mouse handling

        private Vector2 origin;

        /// <summary>
        /// Capture is taken only when the drag controller accepts the press, with EndDrag as the
        /// capture callback. origin is recorded on every press so that DirectMode can measure
        /// offsets from it.
        /// </summary>
        public override void MouseDown(MouseStateEventArgs args)
        {
            if (dragController.OnMouseDown(args))
            {
                InteractionContext.Mouse.AcquireCapture(this, EndDrag, args);
            }

            origin = args.Position;
        }



        /// <summary>
        /// Only a control that holds capture forwards the release, then releases capture.
        /// </summary>
        public override void MouseUp(MouseStateEventArgs args)
        {
            if (InteractionContext.Mouse.IsCaptured(this))
            {
                dragController.OnMouseUp(args);

                InteractionContext.Mouse.ReleaseCapture();
            }
        }

        public override void MouseMove(MouseStateEventArgs args)
        {
            if (DirectMode)
            {
                if (args.LeftButton)
                {
                    var offset = args.Position - origin;

                    // MapClamp's last two arguments are 1, -1 here versus -1, 1 horizontally, so
                    // the vertical mapping runs the opposite way. The result is assigned to Value
                    // in range units.
                    if (verticalDrag)
                    {
                        Value = ValueMap.MapClamp(offset.Y, 0, Bounds.Height, 1, -1);

                    }
                    else
                    {
                        Value = ValueMap.MapClamp(offset.X, 0, Bounds.Width, -1, 1);
                    }



                }

                // DirectMode returns here even without the left button, so the drag controller
                // never sees moves in this mode.
                return;

            }

            if (InteractionContext.Mouse.IsCaptured(this))
            {
                dragController.OnMouseMove(args);

            }
        }

        #endregion

        protected override void OnDraw(IFlareUIRenderer renderer)
        {

            if (sliderView != null)
                sliderView.Draw(renderer);


        }

        private void EndDrag()
        {
            dragController.DoEndDrag();
        }


    }
}
