/*
 * Lays out a button and a file-name label side by side. Clicking the button opens the platform
 * font dialog, and an accepted path that differs from Value replaces it, updates the label and
 * raises ValueChanged.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using SeldaVik.Hud.Base.Controls;
using SeldaVik.Hud.Base.Layout;
using SharpDX;
using Orientation = SeldaVik.Hud.Base.Layout.Orientation;

namespace SeldaVik.UIKit
{
	[ComVisible(false)]
	public class FontSelector : StackPanel
	{
		BangButton bang;
		Label file;
		IFontDialog fdlg;
			
		public string Value
		{
			get;
			set;
		}
		
		public event FontSelectorEventHandler ValueChanged;
		
		public FontSelector (string name, Vector2 origin, string value) : base(origin, Orientation.Horizontal)
		{
			Value = value;
			Name = name;

			bang = new BangButton ();
			// The label first shows the full initial value, while later updates show only the file
			// name.
			file = new Label ("", 0, 0, Value);
			file.DrawBackGround = false;
			file.Brush = eCustomBrush.WidgetBackground;
			AddChildren(true,  bang,file);

			fdlg = OSManager.GetFontDialog();

			bang.Clicked += ButtonClicked;
		}

		private void ButtonClicked (object source, EventArgs args)
		{
			fdlg.ShowDialog (Processed);
		}

		private void Processed (bool result, string path)
		{
			// Cancelled or unchanged picks do nothing.
			if (result && Value != path)
			{
				Value = path;
				file.Text = Path.GetFileName (Value);

				if (ValueChanged != null)
				{
					ValueChanged (this, new ControlEventArgs<FontSelector>(this));
				}
			}
		}
	}
}
