/*
 * A base class for single UI elements. It implements the keyboard, mouse, wheel and pointer
 * listener interfaces with empty virtual methods that subclasses override. It keeps bounds,
 * visibility, hover and name state. The Bounds, IsVisible and Name setters act only when the value
 * changes; they then call the matching protected hook where one exists and raise their event. Draw
 * skips invisible elements and otherwise hands off to OnDraw.
 */
using System;
using System.Runtime.InteropServices;
using SeldaVik.Core.Input;
using SharpDX;

namespace SeldaVik.UIKit
{
	[ComVisible(false)]
	public class SingleControlBase : IUIElement, IKeyboardListener, IMouseListener, IElementRenderView, IMouseWheelListener, IPointerListener
	{
		// Fields
		private SharpDX.RectangleF bounds;
		private bool isHover;
		private string name;
		private bool isVisible = true;

		// Events
		public event EventHandler VisibleChanged;

		public event EventHandler BoundsChanged;

		public event EventHandler Renamed;

		// Methods
		public SingleControlBase()
		{
		}

		protected virtual void OnMouseEnter()
		{
		}

		protected virtual void OnMouseLeave()
		{
		}

		protected virtual void OnDraw(IFlareUIRenderer renderer)
		{
		}

		protected virtual void OnBoundsChanged()
		{
		}

		protected virtual void OnVisibleChanged()
		{
		}

		public void Draw(IFlareUIRenderer renderer)
		{
			// Subclasses override OnDraw rather than Draw, so visibility is checked in one place.
			if (this.IsVisible)
			{
				this.OnDraw(renderer);
			}
		}

		public void MouseEnter()
		{
			// The flag is set before the hook runs, so OnMouseEnter already sees IsHover as true.
			this.isHover = true;
			this.OnMouseEnter();
		}

		public void MouseLeave()
		{
			this.isHover = false;
			this.OnMouseLeave();
		}

		public virtual void MouseDown(MouseStateEventArgs mouseState)
		{
		}

		public virtual void MouseUp(MouseStateEventArgs mouseState)
		{
		}

		public virtual void MouseMove(MouseStateEventArgs mouseState)
		{
		}

		public virtual void OnFocus()
		{
		}

		public virtual void OnLostFocus()
		{
		}

		public virtual void MouseClick(MouseStateEventArgs args)
		{
		}

		public virtual void PreviewKeyDown(KeyStateEventArgs args)
		{
		}

		public virtual void KeyDown(KeyStateEventArgs args)
		{
		}

		public virtual void KeyUp(KeyStateEventArgs args)
		{
		}

		public virtual void MouseWheel(MouseWheelStateEventArgs args)
		{
		}

		public virtual void KeyPress(KeyPressStateEventArgs args)
		{
		}

		public virtual void PointerDown(PointerStateEventArgs args)
		{
		}

		public virtual void PointerMove(PointerStateEventArgs args)
		{
		}

		public virtual void PointerUp(PointerStateEventArgs args)
		{
		}

		// Properties
		public SharpDX.RectangleF Bounds
		{
			get
			{
				return this.bounds;
			}
			set
			{
				if (this.bounds != value)
				{
					// The field is updated before the hook and the event, so both read the new
					// bounds. An unchanged rectangle triggers neither.
					this.bounds = value;
					this.OnBoundsChanged();
					if (this.BoundsChanged != null)
					{
						this.BoundsChanged(this, EventArgs.Empty);
					}
				}
			}
		}

		public virtual bool IsVisible
		{
			get
			{
				return this.isVisible;
			}
			set
			{
				if (this.isVisible != value)
				{
					this.isVisible = value;
					this.OnVisibleChanged();
					if (this.VisibleChanged != null)
					{
						this.VisibleChanged(this, EventArgs.Empty);
					}
				}
			}
		}

		public bool IsHover
		{
			get
			{
				return this.isHover;
			}
		}

		public virtual bool CanFocus
		{
			get
			{
				// Elements cannot take focus unless a subclass overrides this.
				return false;
			}
		}

		public string Name
		{
			get
			{
				return this.name;
			}
			set
			{
				// Renamed fires only on a real change, so setting the same name again does
				// nothing.
				if (this.name != value)
				{
					this.name = value;
					if (this.Renamed != null)
					{
						this.Renamed(this, EventArgs.Empty);
					}
				}
			}
		}

		public object UserData { get; set; }
	}
}
