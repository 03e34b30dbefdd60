/*
 * A latching button: a left mouse press while Enabled sets Value to true and raises ValueChanged,
 * and only Reset clears it again. The caption is kept as a cached DirectWrite layout that is
 * rebuilt when the caption text changes. MaxWidth and MaxHeight limits are applied to that layout
 * and carried into each rebuild. Drawing goes to a view that SetCustomView can replace, and a text
 * draw delegate can be stored and read back through TextDrawAction.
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
	public class FlopButton : SingleControlBase
	{
		// Fields
        private bool value;
        public bool ShowCaption = true;
        public bool Enabled = true;

		private Action<string, IFlareUIRenderer, RectangleF> textDrawAction;
		private IElementRenderView<FlopButton> view;
        /// <summary>
        /// Stays null until Caption is first assigned. Even assigning null builds a layout, since
        /// null becomes an empty string, which differs from the initial null caption.
        /// </summary>
        private TextLayout textCache;
        private string caption;
        private float maxWidth;
        private float maxHeight;


		// Events
		public event FlopButtonEventHandler ValueChanged;

        public string Caption
        {
            get { return this.caption; }
            set
            {
                if (value == null)
                {
                    value = "";
                }
                if (this.caption != value)
                {
                    this.caption = value;
                    
                    if (this.textCache != null)
                    {
                        this.textCache.Dispose();
                        this.textCache = null;
                    }                    
                    RectangleF bounds = this.Bounds;
                    this.textCache = InteractionContext.TextProvider.GetTextLayout(caption, ref bounds, Alignment.MiddleCenter);
                    // A limit set through MaxWidth or MaxHeight carries over to the new layout.
                    if (this.maxWidth != 0) this.textCache.MaxWidth = this.maxWidth;
                    if (this.maxHeight != 0) this.textCache.MaxHeight = this.maxHeight;
                }
            }
        }

		public void SetCustomView(IElementRenderView<FlopButton> view)
		{
			this.view = view;
		}

        public float MaxWidth
        {
            set
            {
                // Ignored until a caption layout exists. Before that neither the layout nor the
                // field changes, so a limit set early is lost.
                if (this.maxWidth != value && this.textCache != null)
                {
                    this.textCache.MaxWidth = value;
                    this.maxWidth = value;
                }
            }
        }

        public float MaxHeight
        {
            set
            {
                if (this.maxHeight != value && this.textCache != null)
                {
                    this.textCache.MaxHeight = value;
                    this.maxHeight = value;
                }
            }
        }

        public SharpDX.DirectWrite.TextLayout CachedText
        {
            get
            {
                return this.textCache;
            }
        }

		public void AttachTextDrawAction(Action<string, IFlareUIRenderer, RectangleF> textDrawAction)
		{
			this.textDrawAction = textDrawAction;
		}

		public Action<string, IFlareUIRenderer, RectangleF> TextDrawAction
		{
			get { return this.textDrawAction; }
		}

		public bool Value
		{
			get
			{
				return this.value;
			}
			private set
			{
				// The event fires only on a real change, so pressing a button that is already set
				// raises nothing.
				if (this.value != value)
				{
					this.value = value;
					if (this.ValueChanged != null)
					{
						this.ValueChanged(this, new ControlEventArgs<FlopButton>(this));
					}
				}
			}
		}

        /// <summary>
        /// Writes the field directly, so ValueChanged is not raised.
        /// </summary>
        public void Reset()
        {
            this.value = false;
        }

        /// <summary>
        /// Like Reset, this skips the setter and raises no event.
        /// </summary>
        public void Set()
        {
            this.value = true;
        }

		// Methods
        public FlopButton(string name, float x, float y, bool defaultvalue) : this(name, new RectangleF(x, y, 20f, 20f), defaultvalue)
		{
            
		}

        public FlopButton(string name, RectangleF bounds, bool defaultvalue)
        {
            this.Enabled = true;
            this.IsVisible = true;
            this.Name = name;
            this.Bounds = bounds;
            this.view = new FlopButtonView(this);
            // Assigned to the field, so the default value raises no ValueChanged.
            this.value = defaultvalue;

        }

		public override void MouseDown(MouseStateEventArgs args)
		{
		    // Right or middle presses, and any press on a disabled button, are ignored.
		    if (args.LeftButton && Enabled)
		    {
		        this.Value = true;
		    }
		}

        protected override void OnDraw(IFlareUIRenderer renderer)
        {
            view.Draw(renderer);
        }
	}
}
