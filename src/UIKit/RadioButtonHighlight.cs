/*
 * Shows a row of FlopButtons with one of them selected, tracked in Selected. It draws each caption
 * itself, underlining the strings in HighLightText without regard to case. Clicks arrive through
 * each button's ValueChanged and raise this control's ValueChanged. Tab, Left and Right move the
 * selection through Select. Captions are set one button at a time with SetLabel.
 */
using System;
using System.Linq;

namespace SeldaVik.UIKit
{
    using Core.Input;
    using Core.Maths;
    using D2D;
    using Hud.Base.Layout;
    using SharpDX;
    using SharpDX.DirectWrite;

    [System.Runtime.InteropServices.ComVisible(false)]public class RadioButtonHighlight : AbstractGridControl<FlopButton>
    {
        private bool showCaption = true;

        /// <summary>
        /// Index of the set button. Only Select, ButtonClicked and KeyDown change it.
        /// </summary>
        public int Selected { get; private set; }
        private int controlWidth;
        private int leftSpacing = 4;

        public RadioButtonHighlight(string name, int x, int y, int county, int controlWidth = 20)
            : base(name, x, y, 1, county)
        {
            Selected = 0;
            this.controlWidth = controlWidth;
        }

        public string[] HighLightText { get; set; }
        private bool HorizontalAlign;

        public event RadioHighlightEventHandler ValueChanged;

        public void SetLabel(int idx, string label)
        {
            children[idx].Caption = label;
        }

        /// <summary>
        /// Reduces the index with the C# remainder operator and sets only that button. Example:
        /// with 4 buttons, Select(5) selects index 1.
        /// </summary>
        public void Select(int index)
        {
            var newidx = index % children.Count;

            for (int i = 0; i < children.Count; i++)
            {
                if (i != newidx) children[i].Reset();
                else children[i].Set();
            }
            this.Selected = newidx;
        }

        public string SelectedLabel => children[Selected].Caption;

        public bool ShowCaption
        {
            set
            {
                this.showCaption = value;
                this.children.ForEach(fb => fb.ShowCaption = showCaption);
            }
        }

        /// <summary>
        /// Resets every other button and selects the sender through Select. It then raises
        /// ValueChanged on every call.
        /// </summary>
        private void ButtonClicked(object source, ControlEventArgs<FlopButton> args)
        {
            for (int i = 0; i < children.Count; i++)
            {
                if (children[i] != args.Control)
                {
                    children[i].Reset();
                }
                else
                {
                    Selected = i;
                    Select(i);
                }
            }

            if (ValueChanged != null)
            {
                ValueChanged(this, new ControlEventArgs<RadioButtonHighlight>(this));
            }
        }

        /// <summary>
        /// Tab and Right step forward, while Shift+Tab and Left step back.
        /// Core.Utilities.InfiniteModIndexer normalises the new index with the button count before
        /// Select is called. KeyDown itself raises no ValueChanged.
        /// </summary>
        public override void KeyDown(KeyStateEventArgs args)
        {
            if (args.Key == InputKey.Tab)
            {
                var tmpselected = Selected;
                if (args.Shift)
                {
                    tmpselected--;
                }
                else tmpselected++;

                tmpselected = Core.Utilities.InfiniteModIndexer(tmpselected, children.Count);
                Select(tmpselected);
                this.Selected = tmpselected;
            }
            if (args.Key == InputKey.Left)
            {
                var tmpselected = Selected;
                {
                    tmpselected--;
                }

                tmpselected = Core.Utilities.InfiniteModIndexer(tmpselected, children.Count);
                Select(tmpselected);
                this.Selected = tmpselected;
            }

            if (args.Key == InputKey.Right)
            {
                var tmpselected = Selected;
                {
                    tmpselected++;
                }

                tmpselected = Core.Utilities.InfiniteModIndexer(tmpselected, children.Count);
                Select(tmpselected);
                this.Selected = tmpselected;
            }
        }

        protected override FlopButton CreateControl(float x, float y, int index)
        {
            var fb = new FlopButton("", new SharpDX.RectangleF(x, y, 20, 20), false);
            fb.ValueChanged += ButtonClicked;
            fb.ShowCaption = showCaption;
            // Caption drawing for every button is routed to DrawHighlight, so the underlining
            // applies to all of them.
            fb.AttachTextDrawAction(this.DrawHighlight);
            if (index == 0) fb.Set();
            return fb;
        }

        /// <summary>
        /// Needs the Direct2D renderer, since it casts renderer to FlareD2DRenderer. The caption is
        /// laid out in r and centred vertically. It is left-aligned unless HorizontalAlign is set.
        /// </summary>
        private void DrawHighlight(string s, IFlareUIRenderer renderer, RectangleF r)
        {
            var d2drenderer = (FlareD2DRenderer)renderer;
            using (var textlayout = InteractionContext.TextProvider.GetTextLayout(s, ref r, Alignment.MiddleCenter))
            {
                textlayout.ParagraphAlignment = ParagraphAlignment.Center;
                textlayout.TextAlignment = HorizontalAlign ? TextAlignment.Center : TextAlignment.Leading;

                // For each non-blank entry, the first occurrence in the caption, ignoring case, is
                // underlined. For example, the caption "Open File" with the entry "file"
                // underlines 4 characters starting at index 5.
                if (HighLightText.Length != 0)
                {
                    for (int i = 0; i < HighLightText.Length; i++)
                    {
                        var text = HighLightText[i];
                        if (HighLightText[i] != null && HighLightText[i].Trim().Length > 0)
                        {
                            var startidx = s.ToLower().IndexOf(text.ToLower());
                            if (startidx >= 0)
                            {
                                textlayout.SetUnderline(true, new TextRange(startidx, text.Length));
                            }
                        }
                    }
                }
                var options = FillShapeOptions.Preset(eCustomBrush.WidgetText);
                // The text is drawn leftSpacing (4) units right of the cell's left edge, using the
                // widget text brush.
                d2drenderer.DrawTextLayout(new Vector2(r.Left + leftSpacing, r.Top), textlayout, ref options);
            }
        }
    }
}
