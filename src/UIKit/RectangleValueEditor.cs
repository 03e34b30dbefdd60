/*
 * Edits a Rectangle through four value editors for X, Y, Width and Height, stacked vertically and
 * set to whole numbers. Any editor change rebuilds Value from all four and raises ValueChanged.
 * The end of an edit in any editor raises EndDrag.
 */
using SharpDX;
using SeldaVik.Hud.Base.Layout;
using System;

namespace SeldaVik.UIKit
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class RectangleValueEditor : StackPanel
    {
        private string[] names;
        private ValueEditor sx;
        private ValueEditor sy;
        private ValueEditor sw;
        private ValueEditor sh;

        public Rectangle Value { get; protected set; }


        public event RectangleValueEditorEventHandler ValueChanged;
        public event EventHandler EndDrag;

        public void SetValue(Rectangle value)
        {
            Value = value;
        }

        public RectangleValueEditor(string name, Vector2 origin, Rectangle defaultvalue) : base(origin, Orientation.Vertical)
        {
            names = new string[] { "X", "Y", "Width", "Height" };
            Spacing = 2;

            Name = name;
            
            // Each editor starts at its component of the default rectangle; Digits 0 and StepSize
            // 1 below make them show and step whole numbers.
            sx = new ValueEditor(100, defaultvalue.X);
            sy = new ValueEditor(100, defaultvalue.Y);
            sw = new ValueEditor(100, defaultvalue.Width);
            sh = new ValueEditor(100, defaultvalue.Height);

            sx.Digits = 0; sy.Digits = 0; sw.Digits = 0; sh.Digits = 0;
            sx.StepSize = 1; sy.StepSize = 1; sw.StepSize = 1; sh.StepSize = 1;

            sx.ValueChanged += SliderChanged;
            sy.ValueChanged += SliderChanged;
            sw.ValueChanged += SliderChanged;
            sh.ValueChanged += SliderChanged;

            AddChildren(true, sx, sy, sw, sh);

            sx.EndEdit += Sx_EndDrag;
            sy.EndEdit += Sx_EndDrag;
            sw.EndEdit += Sx_EndDrag;
            sh.EndEdit += Sx_EndDrag;

            // Value is assigned last and directly, so construction raises no ValueChanged.
            Value = defaultvalue;
        }

        private void SliderChanged(object sender, EventArgs args)
        {
            // Each editor value is cast to int, which truncates toward zero: 12.7 becomes 12 and
            // -3.5 becomes -3.
            Value = new Rectangle((int)sx.Value, (int)sy.Value, (int)sw.Value, (int)sh.Value);

            if (ValueChanged != null)
                ValueChanged(this, new ControlEventArgs<RectangleValueEditor>(this));
        }

        private void Sx_EndDrag(object sender, EventArgs e)
        {
            EndDrag?.Invoke(this, EventArgs.Empty);
        }
    }
}
