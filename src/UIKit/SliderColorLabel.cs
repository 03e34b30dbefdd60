/*
 * Provides a draggable color swatch that edits an RGBA color through its HSV form, and a grid that
 * creates such swatches and relays their events. Assigning Color recomputes the HSV copy. A left
 * press inside the swatch records the screen cursor position. Each later move turns the cursor
 * offset into changes to hue, saturation, value or alpha, converts back to RGB, raises
 * ValueChanged and puts the cursor back at the recorded point. Releasing the button or losing
 * focus ends the drag. The group subscribes to every child it creates and re-raises their events
 * with itself as sender.
 */
namespace SeldaVik.UIKit
{
    using SeldaVik.Core;
    using SeldaVik.Core.Input;
    using SeldaVik.Core.Maths;
    using SeldaVik.Hud.Base.Layout;
    using SharpDX;
    using System;
    using System.Drawing;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Windows.Forms;
    using Point = System.Drawing.Point;
    using RectangleF = SharpDX.RectangleF;

    [ComVisible(false)]
    public class SliderColorLabel : SingleControlBase
    {
        /// <summary>
        /// Set by MouseDown and cleared by MouseUp and OnLostFocus; gates MouseMove and the HSV
        /// readout drawn in OnDraw.
        /// </summary>
        private bool isdragging;
        /// <summary>
        /// Screen cursor position at drag start, which is the reference point for every move
        /// offset.
        /// </summary>
        private Point cpos;

        #region public properties
        private Color4 color;
        public Color4 Color
        {
            get
            {
                return color;
            }
            set
            {
                if (this.color != value)
                {
                    this.color = value;
                    RebuildText();
                }
            }
        }

        /// <summary>
        /// HSV working copy stored in Color4 channels: Red is hue, Green saturation, Blue value,
        /// Alpha alpha, as the OnDraw readout labels them.
        /// </summary>
        private Color4 colorHsv;
        IFlareUIRenderer renderer;
        #endregion
        
        #region public events

        public event SliderColorLabelEventHandler ValueChanged;

        public event SliderColorLabelEventHandler BeginDrag;

        public event SliderColorLabelEventHandler EndDrag;

        public event SliderColorLabelEventHandler OnEnter;

        #endregion

        #region Ctor
        public override void OnLostFocus()
        {
            this.isdragging = false;
        }

        public SliderColorLabel(string name, Vector2 origin, Color4 defaultvalue)
        {
            this.Name = name;
            this.Color = defaultvalue;
            // Needed because the setter skips RebuildText when defaultvalue equals the field's
            // initial zero color, which would leave colorHsv uncomputed.
            this.RebuildText();
            this.Bounds = new RectangleF(origin.X, origin.Y, 20, 20);
        }
        #endregion

        private void RebuildText()
        {
            colorHsv = ColorSpaces.RGBToHSV(this.color);
        }

        #region Ovveride
        public override void MouseDown(MouseStateEventArgs args)
        {
            // Only a left press inside the bounds starts a drag, and a second press during a drag
            // is ignored.
            if (this.CheckHit(args.X, args.Y) && !isdragging && args.LeftButton)
            {
                cpos = Cursor.Position;
                isdragging = true;
                if (BeginDrag != null)
                    BeginDrag(this, new ControlEventArgs<SliderColorLabel>(this));

            }
        }
        public override void MouseUp(MouseStateEventArgs args)
        {
            if(args.LeftButton && isdragging)
            {
                if (EndDrag != null)
                    EndDrag(this, new ControlEventArgs<SliderColorLabel>(this));

                isdragging = false;
            }
        }

        public override void MouseMove(MouseStateEventArgs args)
        {
            if(args.LeftButton && isdragging)
            {
                // Because the cursor is reset to cpos after each move, this offset is the movement
                // since the previous handled move.
                int dX = Cursor.Position.X - cpos.X;
                int dY = Cursor.Position.Y - cpos.Y;
                if (dX == 0 && dY == 0)
                    return;

                var ctrl = Control.ModifierKeys.HasFlag(Keys.Control);
                var alt = Control.ModifierKeys.HasFlag(Keys.Alt);
                var shift = Control.ModifierKeys.HasFlag(Keys.Shift);

                // One pixel changes a component by 0.01, so 100 pixels span the whole 0..1 range.
                // Dragging up 10 px gives dY = -10 and valy = +0.1.
                float valx = dX * 0.01f;
                float valy = dY * -0.01f;

                // Ctrl takes precedence over Shift. Ctrl drags change saturation and Shift drags
                // change alpha. With neither key, vertical movement changes value and horizontal
                // movement changes hue.
                if (ctrl)
                {
                    colorHsv.Green += valy;
                    colorHsv.Green = MathUtil.Clamp(colorHsv.Green, 0f, 1f);
                }
                else if (shift)
                {
                    colorHsv.Alpha += valy;
                    colorHsv.Alpha = MathUtil.Clamp(colorHsv.Alpha, 0f, 1f);
                }
                else
                {
                    colorHsv.Blue += valy;
                    colorHsv.Blue = MathUtil.Clamp(colorHsv.Blue, 0, 1);

                    colorHsv.Red += valx;
                    // Hue goes through MapWrap over 0..1 instead of being clamped like the other
                    // components.
                    colorHsv.Red = ValueMap.MapWrap(colorHsv.Red, 0, 1, 0, 1);
                }

                // Writes the field directly rather than the Color property, so the setter does not
                // replace the edited HSV with a recomputed one.
                this.color = ColorSpaces.HSVToRGB(colorHsv);


                if (this.ValueChanged != null)
                    this.ValueChanged(this, new ControlEventArgs<SliderColorLabel>(this));

                Cursor.Position = cpos;
            }
        }

        public override void KeyDown(KeyStateEventArgs args)
        {
            // Return is the only key handled.
            if (args.Key == InputKey.Return)
            {
                if (this.OnEnter != null)
                    this.OnEnter(this, new ControlEventArgs<SliderColorLabel>(this));
            }
        }

        protected override void OnDraw(IFlareUIRenderer renderer)
        {
            var position = this.Bounds;
            this.renderer = renderer;

            // The fill forces alpha to 1, so alpha appears only in the drag readout.
            renderer.FillRectangle(position, new Color4(color.Red, color.Green, color.Blue, 1));

            //outline
            var outline = DrawShapeOptions.Default;
            renderer.DrawRectangle(ref position, ref outline);

            if (isdragging)
            {
                StringBuilder stb = new StringBuilder();

                stb.Append("H: " + Math.Round(colorHsv.Red, 2).ToString());
                stb.AppendLine(" S: " + Math.Round(colorHsv.Green, 2).ToString());

                stb.Append("V: " + Math.Round(colorHsv.Blue, 2).ToString());
                stb.Append(" A: " + Math.Round(colorHsv.Alpha, 2).ToString());

                renderer.DrawText(stb.ToString(),
                    position, Alignment.TopCenter,
                    colorHsv.Blue > 0.5f ? Color4.Black : Color4.White);
            }
        } 
        #endregion
    }

    [ComVisible(false)]
    public class SliderColorLabelGroup : AbstractGridControl<SliderColorLabel>
    {
        public event SliderColorLabelEventHandler EndDrag;

        public event SliderColorLabelEventHandler BeginDrag;

        public event SliderColorLabelEventHandler ValueChanged;

        public SliderColorLabelGroup(string name, int x, int y, int countx, int county)
            : base(name, x, y, countx, county)
        { }

        /// <summary>
        /// Goes through the Color setter, which refreshes the HSV copy but raises no ValueChanged.
        /// </summary>
        public void SetSlider(int index, Color4 value)
        {
            this.children[index].Color = value;
        }

        /// <summary>
        /// Stores the cell index in UserData so handlers of the relayed events can tell cells
        /// apart. The bounds set here replace the 20x20 bounds from the constructor.
        /// </summary>
        protected override SliderColorLabel CreateControl(float x, float y, int index)
        {
            var tb = new SliderColorLabel("", new Vector2(x, y), Color4.White);
            tb.UserData = index;
            tb.ValueChanged += tb_ValueChanged;
            tb.EndDrag += Tb_EndDrag;
            tb.BeginDrag += Tb_BeginDrag;
            tb.SetBounds(x, y, 100, 30);
            return tb;
        }

        private void Tb_BeginDrag(object sender, ControlEventArgs<SliderColorLabel> args)
        {
            // Passes the child's args unchanged, so listeners can still reach the originating
            // swatch.
            if (this.BeginDrag != null)
                this.BeginDrag(this, args);
        }

        private void Tb_EndDrag(object sender, ControlEventArgs<SliderColorLabel> args)
        {
            if (this.EndDrag != null)
                this.EndDrag(this, args);
        }

        private void tb_ValueChanged(object sender, ControlEventArgs<SliderColorLabel> args)
        {
            if (this.ValueChanged != null)
                this.ValueChanged(this, args);
        }
    }
}
