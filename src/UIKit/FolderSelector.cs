/*
 * A horizontal row of a bang button and a label. Pressing the button opens the platform folder
 * dialog, and a confirmed, different choice becomes Value, is shown in the label and raises
 * ValueChanged.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using SharpDX;

namespace SeldaVik.UIKit
{
	[ComVisible(false)]
	public class FolderSelector : StackPanel
	{
		// Fields
		private BangButton bang;
		private Label file;
		private IFolderDialog fdlg;

		// Events
		public event FolderSelectorEventHandler ValueChanged;

		// Methods
		public FolderSelector(string name, Vector2 origin, string value) : base(origin, SeldaVik.Hud.Base.Layout.Orientation.Horizontal)
		{
			this.Value = value;
			base.Name = name;
			this.bang = new BangButton();
			// The label first shows the whole starting Value, but after a pick it shows only the
			// last part of the path.
			this.file = new Label("", 0f, 0f, this.Value);
			this.file.DrawBackGround = false;
			this.file.Brush = eCustomBrush.WidgetBackground;
			base.AddChildren(true, new IUIElement[] { this.bang, this.file });
			this.fdlg = OSManager.GetFolderDialog();
			this.bang.Clicked += new EventHandler(this.ButtonPressed);
		}

		private void Processed(bool result, string path)
		{
			// A cancelled dialog, or picking the same folder again, changes nothing and raises no
			// event.
			if (result && (this.Value != path))
			{
				this.Value = path;
				this.file.Text = Path.GetFileName(this.Value);
				if (this.ValueChanged != null)
				{
					this.ValueChanged(this, new ControlEventArgs<FolderSelector>(this));
				}
			}
		}

		private void ButtonPressed(object source, EventArgs args)
		{
			this.fdlg.ShowDialog(new Action<bool, string>(this.Processed));
		}

		// Properties
		public string Value { get; set; }
	}
}
