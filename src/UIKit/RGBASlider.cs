/*
 * Edits a Color4 through four level sliders for red, green, blue and alpha on the left and a
 * color-select dialog on the right. A slider change rebuilds the color from all four levels. The
 * Color setter pushes a new color out to every slider and to the dialog, which keeps the two
 * inputs in step. Confirming the dialog writes its color back through the same setter. EndDrag
 * fires when any slider editor ends an edit or when the dialog is confirmed, marking a finished
 * change.
 */
using SharpDX;
using SeldaVik.Hud.Base.Layout;
using System.Collections.Generic;
using System;

namespace SeldaVik.UIKit
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class RGBASlider : StackPanel, IFocusableCollection
    {
        private StackPanel<ColorLevelSlider> sliders;
        private StackPanel rightPanel;
        private ColorSelectDialog colorDialog;
        private Color4 color;


        public Color4 Color
        {
            get { return color; }
            set
            {
                // The inequality check makes assigning the current color a no-op: no slider or
                // dialog is touched and ColorChanged is not raised.
                if (color != value)
                {
                    color = value;

                    sAlpha.Value = value.Alpha;
                    sRed  .Value = value.Red;
                    sGreen.Value = value.Green;
                    sBlue .Value = value.Blue;
                    colorDialog.Color = value;
                        
                    if (ColorChanged != null)
                            ColorChanged(this, new ControlEventArgs<RGBASlider>(this));
                }
            }
        }


        public event ColorSliderEventHandler ColorChanged;

        private string[] names;
        private ColorLevelSlider sRed;
        private ColorLevelSlider sGreen;
        private ColorLevelSlider sBlue;
        private ColorLevelSlider sAlpha;

        /// <summary>
        /// Focus order is the red, green, blue and alpha editors, then the dialog.
        /// </summary>
        public IEnumerable<IUIElement> FocusableItems
        {
            get
            {
                yield return sRed.Editor;
                yield return sGreen.Editor;
                yield return sBlue.Editor;
                yield return sAlpha.Editor;
                yield return colorDialog;
            }
        }

        public event EventHandler EndDrag;

        public void SetValue(Color4 value)
        {
            Color = value;
        }

        public RGBASlider(Color4 defaultvalue) : base(Vector2.Zero, Orientation.Horizontal)
        {
            Spacing = 0;

            Name = "";

            // The backing field is set instead of the property because the setter writes to the
            // sliders and the dialog, which do not exist yet at this point.
            color = defaultvalue;

            sRed = new ColorLevelSlider((Color4)SharpDX.Color.Red, defaultvalue.Red);
            sGreen = new ColorLevelSlider((Color4)SharpDX.Color.Green, defaultvalue.Green);
            sBlue = new ColorLevelSlider((Color4)SharpDX.Color.Blue, defaultvalue.Blue);
            // The alpha slider uses white as its display color.
            sAlpha = new ColorLevelSlider((Color4)SharpDX.Color.White, defaultvalue.Alpha);
            


            sRed.ValueChanged += SliderChanged;
            sGreen.ValueChanged += SliderChanged;
            sBlue.ValueChanged += SliderChanged;
            sAlpha.ValueChanged += SliderChanged;

            sliders = new StackPanel<ColorLevelSlider>(Vector2.Zero, Orientation.Vertical);
            sliders.Orientation = Orientation.Vertical;
            sliders.Spacing = 2;

            sliders.AddChildren(true, sRed, sGreen, sBlue, sAlpha);

            Empty sep = new Empty(20, 20);
            // The dialog starts at the same default color; its DialogOk handler copies the chosen
            // color back through the Color property.
            colorDialog = new ColorSelectDialog("", 0, 0, defaultvalue);

            colorDialog.DialogOk += Tcol_DialogOk;

            rightPanel = new StackPanel(Vector2.Zero, Orientation.Vertical);
            rightPanel.Orientation = Orientation.Vertical;
            rightPanel.AddChildren(sep, colorDialog);

            AddChildren(true, sliders, rightPanel);

            sRed.Editor.EndEdit += Sx_EndDrag;
            sGreen.Editor.EndEdit += Sx_EndDrag;
            sBlue.Editor.EndEdit += Sx_EndDrag;
            sAlpha.Editor.EndEdit += Sx_EndDrag;
        }


        private void SliderChanged(object sender, EventArgs args)
        {
            // Rebuilds the color from the current slider levels in red, green, blue, alpha order
            // and assigns it through the setter, which also updates the dialog.
            Color = new Color4(sRed.Value, sGreen.Value, sBlue.Value, sAlpha.Value);

            if (ColorChanged != null)
                ColorChanged(this, new ControlEventArgs<RGBASlider>(this));
        }

        private void Sx_EndDrag(object sender, EventArgs e)
        {
            EndDrag?.Invoke(this, EventArgs.Empty);
        }

        private void Tcol_DialogOk(object sender, EventArgs e)
        {
            Color = colorDialog.Color;
            EndDrag?.Invoke(this, EventArgs.Empty);
        }
    }
}
