using System.Runtime.InteropServices;
using SeldaVik.Core.Input;
using SeldaVik.Hud.Base.Interaction;
using SharpDX;

namespace SeldaVik.Hud.Base.Controls
{
	/// <summary>
	/// Base Class for the HudController:
	/// A HudController is a Element on the screen(so it can be AutoMoved, AutoRendered,...)
	/// and it can offer visual graphical feedback(user interface) and listen for user input.
	/// </summary>
	[ComVisible(false)]
	public class HudControl : IHudControl, IMouseListener
	{
		private RectangleF bounds;

		public RectangleF Bounds
		{
			get { return bounds; }
			set
			{
				// The hook fires only on a real change, so setting equal bounds does not trigger
				// layout work.
				if (bounds != value)
				{
					bounds = value;
					BoundsChanged();
				}
			}
		}

		protected virtual void OnFocusLost()
		{
		}

		protected virtual void OnGotFocus()
		{
		}

		protected virtual void BoundsChanged()
		{
		}

		void IHudControl.FocusLost()
		{
			OnFocusLost();
		}

		void IHudControl.GotFocus()
		{
			OnGotFocus();
		}

		#region IMouseListener Members

		/// <summary>
		/// Mouse events are accepted and ignored by default.
		/// </summary>
		void IMouseListener.MouseDown(MouseStateEventArgs args)
		{
		}

		void IMouseListener.MouseMove(MouseStateEventArgs args)
		{
		}

		void IMouseListener.MouseUp(MouseStateEventArgs args)
		{
		}

		void IMouseListener.MouseClick(MouseStateEventArgs args)
		{
		}

		#endregion
	}

	[ComVisible(false)]
	public static class IHudControlExtensionMethods
	{
		/// <summary>
		/// Keeps the X and Y position and replaces only width and height, going through the Bounds
		/// setter so BoundsChanged runs.
		/// </summary>
		public static void Resize(this IHudControl hudControl, Vector2 newSize)
		{
			RectangleF bounds = hudControl.Bounds;
			bounds.Width = newSize.X;
			bounds.Height = newSize.Y;
			hudControl.Bounds = bounds;
		}
	}
}
