/*
 * A label whose text is pulled from a caller-supplied function on every read of Text, so it shows
 * the current value without updates being pushed to it. Drawing goes through a replaceable view,
 * and a double click raises DoubleClick.
 */
using System;
using System.Runtime.InteropServices;
using SeldaVik.Core.Input;
using SeldaVik.Hud.Base.Layout;
using SharpDX;
using SharpDX.DirectWrite;
using SharpDX.Direct2D1;
using SharpDX.Mathematics.Interop;
using Factory = SharpDX.DirectWrite.Factory;

namespace SeldaVik.UIKit
{
	[ComVisible(false)]
	public class DebugLabel : SingleControlBase
	{
		// Fields
        private readonly Func<string> getValueFunc;
        private IElementRenderView<DebugLabel> view;

		// Properties
		public string Tag { get; set; }
		public bool DrawBackGround { get; set; }
		public eCustomBrush Brush { get; set; }
		public Alignment TextAlignment { get; set; }
		public bool AutoSize { get; set; }
		public int Padding { get; set; }
		public int MinimumWidth { get; set; }
		public int MinimumHeight { get; set; }
		public int MaxWidth { get; set; }


		// Events
		public event EventHandler DoubleClick;

		// Methods
        public DebugLabel(string name, float x, float y, Func<string> getValueFunc, int w = 120)
		{
            // The function is required up front because Text calls it without a check on every
            // read.
            if (getValueFunc == null)
            {
                throw new ArgumentNullException("getValueFunc");
            }
            
			this.Name = name;
            this.getValueFunc = getValueFunc;
            DrawBackGround = true;
			this.Brush = eCustomBrush.WidgetText;
			// Height is fixed at 20, and width defaults to 120 unless w is given.
			base.Bounds = new RectangleF(x, y, w, 20f);
			this.TextAlignment = Alignment.MiddleLeft;
			this.Tag = "";
		    view = new DebugLabelView(this);
		}

        public string Text
		{
			get
			{
                return getValueFunc();
			}
		}

        public IElementRenderView<DebugLabel> View
        {
            get { return view; }
            set
            {
                // A null view would make OnDraw throw, so it is refused here.
                if (value == null)
                {
                    throw new ArgumentNullException("View");
                }
                view = value;
            }
        }

		public override void MouseClick(MouseStateEventArgs args)
		{
			if (this.DoubleClick != null)
			{
				// Single clicks are ignored. Only a click whose ClickCount is exactly 2 raises the
				// event, so a third click in a row does not.
				if (args.ClickCount == 2)
				{
					this.DoubleClick(this, EventArgs.Empty);
				}
			}
		}

		protected override void OnDraw(IFlareUIRenderer renderer)
		{
		    view.Draw(renderer);
		}
	}
}
