/*
 * Edits an RGBA color through RGB, hue, saturation, brightness and alpha sliders, a
 * saturation/brightness grid and typed values, with current and previous swatches beside them.
 * Every edit builds a new color and assigns it to Color, whose setter recomputes the HSV copy in
 * hsv, refreshes every slider, text box and the grid through UpdateSliders, and raises
 * ColorChanged. Each GradientSlider pairs a GradientChannel row with a gradient view and two
 * callbacks: one pulls picker state into the row, the other pushes slider edits back.
 */
using SeldaVik.Core;
using SeldaVik.Core.Maths;
using SeldaVik.Hud.Base.Layout;
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.UIKit
{
    [ComVisible(false)]
    public class ColorPicker : ControlContainer, IDisposable
    {
        private SharpDX.Color4 color;
        private SharpDX.Color4 previousColor;
        /// <summary>
        /// HSV copy of color (X hue, Y saturation, Z brightness), rewritten from RGB on every Color
        /// change, so HSV edits must go through Color rather than write this field alone.
        /// </summary>
        private SharpDX.Vector3 hsv;
        private StackPanel panels;
        private StackPanel firstPanel;

        private StackPanel sliders;
        private GradientSlider red;
        private GradientSlider green;
        private GradientSlider blue;
        private GradientChannel hue;
        private GradientSlider saturation;
        private GradientSlider brightness;
        private GradientSlider alpha;

        private SliderSB saturationBrightnessGrid;

        private StackPanel rightPanel;
        private ColorDisplayControl currentColorDisplay;
        private ColorDisplayControl previousColorDisplay;
        private TextBoxTabOrderController tabOrder;

        private const int Rounding = 2;
        public SharpDX.Color4 PreviousColor
        {
            get => previousColor;
            set
            {
                if (previousColor != value)
                {
                    previousColor = value;
                    previousColorDisplay.Color = value;
                }
            }
        }
        public SharpDX.Color4 Color
        {
            get => color;
            set
            {
                // The equality check ends feedback: if a slider set during UpdateSliders raises
                // ValueChanged, its callback writes back the same value and Color sees no change.
                if (color != value)
                {
                    color = value;
                    // Alpha is not part of hsv; HSV edits carry it over through color.Alpha.
                    ColorSpaces.RGBToHSV(color.Red, color.Green, color.Blue, out hsv.X, out hsv.Y, out hsv.Z);
                    UpdateSliders();
                    if (ColorChanged != null)
                    {
                        ColorChanged(this, EventArgs.Empty);
                    }

                }
            }
        }
        void UpdateSliders()
        {
            red.Update();
            green.Update();
            blue.Update();

            // Hue has no GradientSlider wrapper, so it is set directly; with hsv.X at 0.25 the box
            // shows Math.Round(89.75) = 90.
            hue.Slider.Value = hsv.X;
            hue.TextBox.Text = Math.Round(hsv.X * 359, 0).ToString();
            saturation.Update();
            brightness.Update();
            alpha.Update();

            saturationBrightnessGrid.Value = new SharpDX.Vector2(hsv.Y, hsv.Z);
            // The grid's base is the pure hue at full saturation and brightness.
            var color = ColorSpaces.HSVToRGB(hsv.X, 1, 1, 1);
            saturationBrightnessGrid.BaseColor = color;
            currentColorDisplay.Color = this.color;
        }
        public ColorPicker() : base(new SharpDX.RectangleF(0, 0, 200, 200))
        {
            var defaultValue = SharpDX.Color.Red;
            panels = new StackPanel(SharpDX.Vector2.Zero, Orientation.Horizontal);
            panels.Spacing = 5;
            firstPanel = new StackPanel(SharpDX.Vector2.Zero, Orientation.Vertical);
            var empty = new Empty(200, 0);
            firstPanel.AddChild(empty);
            saturationBrightnessGrid = new SliderSB("", 0, 0, SharpDX.Vector2.Zero);
            saturationBrightnessGrid.Resize(200, 200);
            firstPanel.AddChild(saturationBrightnessGrid);
            panels.AddChild(firstPanel);
            sliders = new StackPanel(SharpDX.Vector2.Zero, Orientation.Vertical)
            {
                Spacing = 5,

            };
            // Layout is suspended while the rows are added and recomputed once by
            // ResumeLayout(true).
            sliders.SuspendLayout();
            // RGBA sliders use Color4 indices 0–3 (red, green, blue, alpha) and show values on a
            // 0–255 scale.
            red = new GradientSlider("R", (v) => ApplyGradient(0, v), (f) => ApplyChannel(0, f), 255);
            green = new GradientSlider("G", (v) => ApplyGradient(1, v), (f) => ApplyChannel(1, f), 255);
            blue = new GradientSlider("B", (v) => ApplyGradient(2, v), (f) => ApplyChannel(2, f), 255);
            alpha = new GradientSlider("A", (v) => ApplyGradient(3, v), (f) => ApplyChannel(3, f), 255);
            var empty1 = new Empty(red.Control.Bounds);

            hue = new GradientChannel("H", 359);
            var huev = new HueSliderView(hue.Slider);
            hue.Slider.View = huev;
            hue.Slider.ValueChanged += (s, a) => ApplyHsv(0, hue.Slider.Value);
            // Saturation's pull callback reads hsv.Y and paints from grey (S = 0) to the full hue
            // at the current brightness; its push callback ignores f and reads the slider, which
            // holds the same value.
            saturation = new GradientSlider("S", (v) => {
                v.Control.Slider.Value = hsv.Y;
                v.View.StartColor = ColorSpaces.HSVToRGB(hsv.X, 0, hsv.Z, 1);
                v.View.EndColor = ColorSpaces.HSVToRGB(hsv.X, 1, hsv.Z, 1);
                v.Control.TextBox.Text = Math.Round(v.Control.Slider.Value * 100, 0).ToString();
            }, (f) => ApplyHsv(1, saturation.Control.Slider.Value), 100);
            // Brightness does the same for hsv.Z, from black (V = 0) to the current hue and
            // saturation at full brightness.
            brightness = new GradientSlider("V", (v) => {
                v.Control.Slider.Value = hsv.Z;
                v.View.StartColor = ColorSpaces.HSVToRGB(hsv.X, hsv.Y, 0, 1);
                v.View.EndColor = ColorSpaces.HSVToRGB(hsv.X, hsv.Y, 1, 1);
                v.Control.TextBox.Text = Math.Round(v.Control.Slider.Value * 100, 0).ToString();
            }, (f) => ApplyHsv(2, brightness.Control.Slider.Value), 100);
            sliders.AddChild(red.Control);
            sliders.AddChild(green.Control);
            sliders.AddChild(blue.Control);
            sliders.AddChild(empty1);
            sliders.AddChild(hue);
            sliders.AddChild(saturation.Control);
            sliders.AddChild(brightness.Control);
            sliders.AddChild(empty1);
            sliders.AddChild(alpha.Control);
            sliders.ResumeLayout(true);
            panels.AddChild(sliders);
            AddChild(panels);

            var label = new Label("", 0, 0, "History");
            label.Resize(60, 20);
            label.Alignment = Hud.Base.Layout.Alignment.MiddleCenter;
            rightPanel = new StackPanel(SharpDX.Vector2.Zero, Orientation.Vertical);
            rightPanel.AddChild(label);
            currentColorDisplay = new ColorDisplayControl("Current",  0, 0);
            currentColorDisplay.Resize(60, 60);
            previousColorDisplay = new ColorDisplayControl("Previous",  0, 0);
            previousColorDisplay.Resize(60, 60);
            rightPanel.AddChildren(currentColorDisplay, previousColorDisplay);
            panels.AddChild(rightPanel);
            // Assigned through the setter so hsv and all sliders get initialized, before the grid
            // handler below is attached.
            Color = defaultValue;
            saturationBrightnessGrid.ValueChanged += (s, a) =>
            {
              
                
                // Grid X and Y replace saturation and brightness; hue and the current alpha are
                // kept.
                var v = hsv;
                v[1] = saturationBrightnessGrid.Value.X;
                v[2] = saturationBrightnessGrid.Value.Y;
                Color = ColorSpaces.HSVToRGB(v.X, v.Y, v.Z,color.Alpha);
            };
            tabOrder =  new TextBoxTabOrderController(red.Control.TextBox, green.Control.TextBox, blue.Control.TextBox, hue.TextBox,saturation.Control.TextBox,brightness.Control.TextBox,alpha.Control.TextBox);
           
        }

        void ApplyGradient(int index, GradientSlider view)
        {
            // This text is overwritten right after by GradientSlider.Update with the slider value
            // on the 0–255 scale.
            view.Control.TextBox.Text = Math.Round(view.Control.Slider.Value, 2).ToString();
            view.Control.Slider.Value = color[index];
            // The gradient runs from the current color with this channel at 0 to it at 1; for
            // green on (1, 0.5, 0, 1) it spans (1, 0, 0, 1) to (1, 1, 0, 1).
            var sb = color;
            sb[index] = 0;
            view.View.StartColor = sb;
            sb[index] = 1;
            view.View.EndColor = sb;
        }
        void ApplyChannel(int index, float value)
        {
            var v = color;
            v[index] = value;
            Color = v;
        }
        void ApplyHsv(int index, float value)
        {
            // Changes a copy, so hsv itself is only rewritten inside the Color setter.
            var v = hsv;
            v[index] = value;
            Color = ColorSpaces.HSVToRGB(v.X,v.Y,v.Z,color.Alpha);
        }


        public void Dispose()
        {
            red.Dispose();
            green.Dispose();
            blue.Dispose();
            saturation.Dispose();
            brightness.Dispose();
            alpha.Dispose();
            saturationBrightnessGrid.Dispose();

            ((IDisposable)hue.Slider.View).Dispose();

        }

        public event EventHandler ColorChanged;

        /// <summary>
        /// One row of label, slider and text box; MaxValue maps the slider's 0–1 value to the
        /// integers 0..MaxValue shown in the box.
        /// </summary>
        class GradientChannel : StackPanel
        {
            Label label;
            Slider slider;
            TextBox textBox;
            private readonly int MaxValue;
            public Slider Slider => slider;
            public TextBox TextBox => textBox;
            public GradientChannel(string name, int maxValue) : base(SharpDX.Vector2.Zero, Orientation.Horizontal)
            {
                MaxValue = maxValue;
                Spacing = 5;
                label = new Label("", 0, 0, name);
                label.DrawBackGround = false;
                label.Resize(30, 20);
                label.Alignment = Alignment.MiddleLeft;
                slider = new Slider("", 0, 0, 0);
                slider.SliderWidth = 7;
                textBox = new TextBox("", 0, 0, "0", eTextMask.Any);
                textBox.Resize(40, 20);
                textBox.EnterOnClick = true;
                textBox.EndEdit += TextBox_EndEdit;
                textBox.customKeyHandler = HandleArrow;
                textBox.customPreviewKeyHandler = HandleArrow;
                AddChildren(label, slider, textBox);
            }
            private bool HandleArrow(SeldaVik.Core.Input.KeyStateEventArgs args)
            {
                if (args.Key == SeldaVik.Core.Input.InputKey.Down)
                {
                    // Arrow keys step one integer unit and stop at the ends: with MaxValue 255 and
                    // slider 0.5, Math.Round(127.5) gives 128, Up makes 129, and the slider
                    // becomes 129/255 ≈ 0.506.
                    int v = (int)Math.Round(slider.Value * MaxValue);
                    if (v > 0)
                        v--;
                    slider.Value = (float)v / MaxValue;
                    return true;
                }
                else if (args.Key == SeldaVik.Core.Input.InputKey.Up)
                {
                    int v = (int)Math.Round(slider.Value * MaxValue);
                    if (v < MaxValue)
                        v++;
                    slider.Value = (float)v/ MaxValue;
                    return true;
                }
                // Returning false leaves keys other than Up and Down unhandled.
                return false;
                
            }

            void TextBox_EndEdit(object sender, EventArgs e)
            {
                int result;
                // Typed integers are clamped, so "300" in a 255 row sets the slider to 1; text
                // that fails to parse is restored from the slider.
                if (int.TryParse(textBox.Text, out result))
                {
                    result = SharpDX.MathUtil.Clamp(result, 0, MaxValue);
                    slider.Value = (float)result / MaxValue;

                }   
                else
                    textBox.Text = Math.Round(slider.Value * MaxValue, 0).ToString();
                
            }
        }
        /// <summary>
        /// Binds a channel row to a two-color gradient view: updateAction pulls picker state into
        /// the row, updateColor pushes a slider move to the picker.
        /// </summary>
        class GradientSlider : IDisposable
        {
            int maxValue;
            Action<float> updateColor;
            Action<GradientSlider> updateAction;
            GradientChannel channel;
            DualGradientSliderView view;
            public GradientChannel Control => channel;
            public DualGradientSliderView View => view;
            public GradientSlider(string name, Action<GradientSlider> updateAction, Action<float> updateColor, int maxValue)
            {
                this.maxValue = maxValue;
                this.updateColor = updateColor;
                this.updateAction = updateAction;
                channel = new GradientChannel(name, maxValue);
                view = new DualGradientSliderView(channel.Slider);
                channel.Slider.View = view;
                channel.Slider.ValueChanged += Slider_ValueChanged;
            }

            private void Slider_ValueChanged(object source, ControlEventArgs<Slider> button)
            {
                // Pushes the value first, then shows it on the integer scale, e.g. 0.2 with
                // maxValue 100 shows 20.
                updateColor(channel.Slider.Value);
                channel.TextBox.Text = Math.Round(channel.Slider.Value * maxValue, 0).ToString();
            }
            public void Update()
            {
                updateAction(this);
                // Runs after updateAction, so the text ends on the maxValue scale whatever the
                // callback wrote.
                channel.TextBox.Text = Math.Round((double)channel.Slider.Value * maxValue, 0).ToString();
            }
            public void Dispose()
            {
                view.Dispose();
            }
        }
    }
}
