/*
 * Holds text, brush, alignment and border settings for a view object to draw, and raises
 * DoubleClick on a two-click mouse click.
 */
using System;
using SeldaVik.Hud.Base.Layout;
using SharpDX;

namespace SeldaVik.UIKit {

    [System.Runtime.InteropServices.ComVisible(false)]
    public class Label : SingleControlBase {

        public event EventHandler DoubleClick;

        private string text;

        public string Text {
            get {
                return text;
            }
            // Null is stored as an empty string, so Text is never null after it is set.
            set {
                if (value == null) {
                    value = "";
                }
                this.text = value;
            }
        }

        public string Tag { get; set; }

        public bool DrawBackGround { get; set; }
        public bool DrawBorder { get; set; }

        public eCustomBrush Brush { get; set; }

        public eCustomBrush BackgroundBrush { get; set; }

        public Alignment Alignment { get; set; }

        

        /// <summary>
        /// Creates an unnamed label at (0,0), 120 by 20 pixels, through the bounds constructor.
        /// </summary>
        public Label(string defaultvalue = "")
            : this("", new RectangleF(0f, 0f, 120f, 20f), defaultvalue) {

        }

        /// <summary>
        /// The other constructors all end here. Defaults are a background, a border, centred text
        /// and the widget text and background brushes.
        /// </summary>
        public Label(string name, RectangleF bounds, string defaultvalue = "") {
            this.Name = name;
            this.Text = defaultvalue;
            this.DrawBackGround = true;
            this.Brush = eCustomBrush.WidgetText;
            this.BackgroundBrush = eCustomBrush.WidgetBackground;
            this.Bounds = bounds;
            this.Alignment = Alignment.MiddleCenter;
            this.Tag = "";
            // Drawing is handed to LabelView, which reads this label's properties.
            this.view = new LabelView(this);
            this.DrawBorder = true;
        }

        /// <summary>
        /// Creates a label 120 by 20 pixels at the given point.
        /// </summary>
        public Label(string name, float x, float y, string defaultvalue = "")
            : this(name, new RectangleF(x, y, 120f, 20f), defaultvalue) {
        }

        public bool AutoSize { get; set; }

        public int Padding { get; set; }

        public int MinWidth { get; set; }

        public int MinHeight { get; set; }

        public int MaxWidth { get; set; }

        private IElementRenderView<Label> view;

        /// <summary>
        /// Nothing happens for other click counts or when no handler is attached.
        /// </summary>
        public override void MouseClick(Core.Input.MouseStateEventArgs args) {
            if (DoubleClick != null && args.ClickCount == 2) {
                DoubleClick(this, EventArgs.Empty);
            }
        }

        protected override void OnDraw(IFlareUIRenderer renderer) {
            view.Draw(renderer);
        }

    }
}
