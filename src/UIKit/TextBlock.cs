/*
 * Two text labels share one layout routine. TextBlockDelegate takes its text from a Func<string>
 * evaluated whenever the layout is rebuilt, and TextBlock holds a fixed string. In both, a setter
 * that changes the font, size, alignment, wrapping or a minimum disposes and rebuilds the
 * TextFormat and TextLayout through InteractionContext.TextProvider. The control is then resized
 * to the measured text or the minimum size, whichever is larger. TextBlockDelegate also rebuilds
 * on every draw, so its label follows the delegate's current result; TextBlock rebuilds only when
 * one of its properties changes.
 */
using System;
using System.Runtime.InteropServices;
using SeldaVik.Core.Input;
using SeldaVik.Hud.Base.Layout;
using SharpDX;
using SharpDX.DirectWrite;

namespace SeldaVik.UIKit
{
    [ComVisible(false)]
    public class TextBlockDelegate : SingleControlBase
    {
        private Alignment alignment;

        private Func<string> text;
        private string fontName;
        private float fontSize;
        private float minimumWidth;
        private float minimumHeight;

        private bool wrap;
        private float wrapWidth;

        /// <summary>
        /// The format and layout are owned by this control and replaced together on each rebuild.
        /// </summary>
        private TextFormat textFormat;
        private TextLayout textLayout;

        /// <summary>
        /// When true, OnDraw fills the bounds with the widget background brush and outlines them
        /// with the widget border brush before drawing the text.
        /// </summary>
        public bool DrawBackground;

        /// <summary>
        /// A changed delegate is only stored. No rebuild happens here because OnDraw invokes it
        /// again at the next draw.
        /// </summary>
        public Func<string> Text
        {
            get { return this.text; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("Text");
                }
                if (this.text != value)
                {
                    this.text = value;
                }
            }
        }

        public string FontName
        {
            get { return this.fontName; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("FontName");
                }
                if (this.fontName != value)
                {
                    this.fontName = value;
                    this.UpdateTextLayout();
                }
            }
        }

        public float FontSize
        {
            get { return this.fontSize; }
            set
            {
                if (this.fontSize != value)
                {
                    this.fontSize = value;
                    this.UpdateTextLayout();
                }
            }
        }

        public float MinimumWidth
        {
            get { return this.minimumWidth; }
            set
            {
                if (this.minimumWidth != value)
                {
                    this.minimumWidth = value;
                    this.UpdateTextLayout();
                }
            }
        }

        public float MinimumHeight
        {
            get { return this.minimumHeight; }
            set
            {
                if (this.minimumHeight != value)
                {
                    this.minimumHeight = value;
                    this.UpdateTextLayout();
                }
            }
        }

        public Alignment Alignment
        {
            get { return this.alignment; }
            set
            {
                if (this.alignment != value)
                {
                    this.alignment = value;
                    this.UpdateTextLayout();
                }
            }
        }

        public bool Wrap
        {
            get { return this.wrap; }
            set
            {
                if (this.wrap != value)
                {
                    this.wrap = value;
                    this.UpdateTextLayout();
                }
            }
        }

        public float WrapWidth
        {
            get { return this.wrapWidth; }
            set
            {
                if (this.wrapWidth != value)
                {
                    this.wrapWidth = value;
                    this.UpdateTextLayout();
                }
            }
        }
        public Color4 Color { get; set; }


        /// <summary>
        /// The previous format and layout are disposed before new ones are created. The layout box
        /// is wrapWidth wide and 5000 tall, which leaves a tall box for wrapped lines.
        /// </summary>
        private void UpdateTextLayout()
        {
            if (this.textFormat != null)
            {
                this.textFormat.Dispose();
                this.textFormat = null;
            }
            if (this.textLayout != null)
            {
                this.textLayout.Dispose();
                this.textLayout = null;
            }
            var rect = new RectangleF(0, 0, wrapWidth, 5000);

            this.textFormat = InteractionContext.TextProvider.CreateTextFormat(FontName, FontSize);
            // Text() is invoked here, so the delegate runs once per rebuild, including once per
            // draw.
            this.textLayout = InteractionContext.TextProvider.CreateTextLayout(Text(), textFormat, ref rect, this.alignment);

            this.textLayout.WordWrapping = this.wrap ? WordWrapping.Wrap : WordWrapping.NoWrap;

            //textstateformat proper resizing target
            var metrics = textLayout.Metrics;

            // The control takes the larger of each minimum and the measured extent. For example,
            // text measuring 80 by 14 with MinimumWidth 0 and MinimumHeight 20 gives Resize(80,
            // 20).
            float w = (minimumWidth > metrics.Width) ? minimumWidth : metrics.Width;
            float h = (minimumHeight > metrics.Height) ? minimumHeight : metrics.Height;

            this.Resize(w, h);

        }

        /// <summary>
        /// Fields are assigned directly so that no setter rebuilds early. The delegate is called
        /// during construction, and the Text setter's null check does not run for it. The final
        /// UpdateTextLayout resizes from the measured text, so the initial w by 20 is only a
        /// starting size.
        /// </summary>
        public TextBlockDelegate(string name, int x, int y, Func<string> text, int w = 120)
        {
            this.Name = name;
            this.text = text;
            Color = Color4.Black;
            this.SetBounds(x, y, w, 20);

            this.fontName = "Consolas";
            this.fontSize = 12;
            this.alignment = Alignment.MiddleCenter;
            this.wrap = false;
            this.wrapWidth = 100;


            this.UpdateTextLayout();
        }
        /// <summary>
        /// rect is taken before this draw's rebuild and resize. The background therefore uses the
        /// size from before the resize, while the text is placed at Bounds.TopLeft read afterwards.
        /// </summary>
        protected override void OnDraw(IFlareUIRenderer renderer)
        {
            //text-stateformat
            var rect = Bounds;

            UpdateTextLayout();

            if (DrawBackground)
            {
                renderer.FillRectangle(rect, eCustomBrush.WidgetBackground);
                renderer.DrawRectangle(rect, eCustomBrush.WidgetBorder);

            }

            renderer.DrawTextLayout(Bounds.TopLeft, textLayout, Color);


        }
    }
    [ComVisible(false)]
    public class TextBlock : SingleControlBase
    {
        private Alignment alignment;

        private string text;
        private string fontName;
        private float fontSize;
        private float minimumWidth;
        private float minimumHeight;

        private bool wrap;
        private float wrapWidth;

        private TextFormat textFormat;
        private TextLayout textLayout;

        public bool DrawBackground;

        /// <summary>
        /// Unlike TextBlockDelegate.Text, a changed string rebuilds the layout at once, because
        /// this class's OnDraw never rebuilds.
        /// </summary>
        public string Text
        {
            get { return this.text; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("Text");
                }
                if (this.text != value)
                {
                    this.text = value;
                    this.UpdateTextLayout();
                }
            }
        }

        public string FontName
        {
            get { return this.fontName; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("FontName");
                }
                if (this.fontName != value)
                {
                    this.fontName = value;
                    this.UpdateTextLayout();
                }
            }
        }

        public float FontSize
        {
            get { return this.fontSize; }
            set
            {
                if (this.fontSize != value)
                {
                    this.fontSize = value;
                    this.UpdateTextLayout();
                }
            }
        }

        public float MinimumWidth
        {
            get { return this.minimumWidth; }
            set
            {
                if (this.minimumWidth != value)
                {
                    this.minimumWidth = value;
                    this.UpdateTextLayout();
                }
            }
        }

        public float MinimumHeight
        {
            get { return this.minimumHeight; }
            set
            {
                if (this.minimumHeight != value)
                {
                    this.minimumHeight = value;
                    this.UpdateTextLayout();
                }
            }
        }

        public Alignment Alignment
        {
            get { return this.alignment; }
            set
            {
                if (this.alignment != value)
                {
                    this.alignment = value;
                    this.UpdateTextLayout();
                }
            }
        }

        public bool Wrap
        {
            get { return this.wrap; }
            set
            {
                if (this.wrap != value)
                {
                    this.wrap = value;
                    this.UpdateTextLayout();
                }
            }
        }

        public float WrapWidth
        {
            get { return this.wrapWidth; }
            set
            {
                if (this.wrapWidth != value)
                {
                    this.wrapWidth = value;
                    this.UpdateTextLayout();
                }
            }
        }
        public Color4 Color { get; set; }


        /// <summary>
        /// This is the same rebuild as in TextBlockDelegate, except that the layout box is
        /// wrapWidth by minimumHeight, and minimumHeight stays 0 unless MinimumHeight was set.
        /// </summary>
        private void UpdateTextLayout()
        {
            if (this.textFormat != null)
            {
                this.textFormat.Dispose();
                this.textFormat = null;
            }
            if (this.textLayout != null)
            {
                this.textLayout.Dispose();
                this.textLayout = null;
            }
            var rect = new RectangleF(0, 0, wrapWidth, minimumHeight);

            this.textFormat = InteractionContext.TextProvider.CreateTextFormat(FontName, FontSize);
            this.textLayout = InteractionContext.TextProvider.CreateTextLayout(Text, textFormat, ref rect, this.alignment);

            this.textLayout.WordWrapping = this.wrap ? WordWrapping.Wrap : WordWrapping.NoWrap;

            //textstateformat proper resizing target
            var metrics = textLayout.Metrics;

            float w = (minimumWidth > metrics.Width) ? minimumWidth : metrics.Width;
            float h = (minimumHeight > metrics.Height) ? minimumHeight : metrics.Height;

            this.Resize(w, h);

        }

        /// <summary>
        /// As in TextBlockDelegate, fields are set directly and the layout is built once at the
        /// end. The text argument bypasses the Text setter's null check.
        /// </summary>
        public TextBlock(string name, int x, int y, string text, int w = 120)
        {
            this.Name = name;
            this.text = text;
            Color = Color4.Black;
            this.SetBounds(x, y, w, 20);

            this.fontName = "Consolas";
            this.fontSize = 12;
            this.alignment = Alignment.MiddleCenter;
            this.wrap = false;
            this.wrapWidth = 100;


            this.UpdateTextLayout();
        }
        /// <summary>
        /// This draws the layout built at the last property change; nothing is measured or rebuilt
        /// per frame.
        /// </summary>
        protected override void OnDraw(IFlareUIRenderer renderer)
        {
            //text-stateformat
            var rect = Bounds; 

            if (DrawBackground)
            {
                renderer.FillRectangle(rect, eCustomBrush.WidgetBackground);
                renderer.DrawRectangle(rect, eCustomBrush.WidgetBorder);

            }
            
            // The layout's own alignment places the text inside its box, and the box's top-left
            // corner goes at Bounds.TopLeft.
            renderer.DrawTextLayout(Bounds.TopLeft, textLayout, Color);


        }
    }
}
