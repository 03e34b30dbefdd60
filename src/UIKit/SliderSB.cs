/*
 * SliderSB is a two-dimensional picker whose Value is a position stored directly, with no drag
 * controller. Presses and left-button drags convert the pointer to (u, v), with v counted upward
 * from the bottom edge. UpdateSlider turns Value back into CursorPosition for the view and callers
 * to read.
 */
using System;
using SharpDX;
using System.Runtime.InteropServices;
using SeldaVik.Core.Input;
using SeldaVik.Core.Maths;

namespace SeldaVik.UIKit
{
    [ComVisible(false)]
    public class SliderSB : SingleControlBase, IDisposable
    {
        private SaturationBrightnessView view;

        private Vector2 value;

        private Vector2 cursorPosition;


        public float CursorRadius { get; set; }

        public Vector2 CursorPosition { get { return cursorPosition; } }

        public event SliderSBEventHandler ValueChanged;

        public Color4 BaseColor
        {
            set { this.view.BaseColor = value; }
        }



        /// <summary>
        /// Only a real change stores the value, moves the cursor and raises ValueChanged.
        /// </summary>
        public Vector2 Value
        {
            get { return this.value; }
            set
            {
                if (this.value != value)
                {
                    this.value = value;
                    UpdateSlider();

                    if (ValueChanged != null)
                        ValueChanged(this, new ControlEventArgs<SliderSB>(this));
                }
            }

        }

        public SliderSB(string name, float x, float y, Vector2 defaultvalue)
        {
            this.Name = name;
            this.view = new SaturationBrightnessView(this);

            this.SetBounds(x, y, 100, 100);

            // If defaultvalue equals the zero-initialized field, the setter skips its work, which
            // is another reason UpdateSlider is called below.
            this.Value = defaultvalue;

            CursorRadius = 4;

            //bounds change occured , but in constructor, so update slider
            UpdateSlider();
        }

        protected override void OnBoundsChanged()
        {

            UpdateSlider();
        }

        /// <summary>
        /// This is the inverse of the mouse mapping. With Bounds (0, 0, 100, 100) and Value (0.25,
        /// 0.25), the cursor lands at (25, 75), the same point a click there produces.
        /// </summary>
        private void UpdateSlider()
        {
            var pt = Value;

            cursorPosition.X = Bounds.Left + pt.X * Bounds.Width;

            cursorPosition.Y = Bounds.Bottom - pt.Y * Bounds.Height;
        }

        #region mouse handling

        public override void MouseDown(MouseStateEventArgs args)
        {
            if (args.LeftButton)
            {
                // u and v are not clamped, so a pointer outside Bounds gives components below 0 or
                // above 1.
                float u = args.Position.X - Bounds.Left;
                u /= Bounds.Width;

                float v = args.Position.Y - Bounds.Top;
                v /= Bounds.Height;

                v = 1 - v;

                this.Value = new Vector2(u, v);
                UpdateSlider();
            }
        }



        public override void MouseUp(MouseStateEventArgs args)
        {
        }

        public override void MouseMove(MouseStateEventArgs args)
        {
            if (args.LeftButton)
            {
                float u = args.Position.X - Bounds.Left;
                u /= Bounds.Width;

                float v = args.Position.Y - Bounds.Top;
                v /= Bounds.Height;

                v = 1 - v;

                this.Value = new Vector2(u, v);
                UpdateSlider();
            }
        }

        #endregion

        protected override void OnDraw(IFlareUIRenderer renderer)
        {
            view.Draw(renderer);
        }

        public void Dispose()
        {
            view.Dispose();
        }
    }
}
