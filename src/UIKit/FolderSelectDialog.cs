/*
 * Shows a folder path on a label beside a button. Clicking opens the platform folder dialog, and a
 * choice that names an existing directory updates the label and path and raises ValueChanged.
 */
using System;
using System.IO;
using System.Windows.Forms;
using SharpDX;
using SeldaVik.Core;
using SeldaVik.Hud.Base.Layout;
namespace SeldaVik.UIKit
{
	public class FolderSelectDialog : LabelBang
	{
		public event EventHandler ValueChanged;
		
		string path;
		public string Path
		{
			get { return path; }
			// Setting Path directly updates the label without raising ValueChanged.
			set {
				path = value;
				this.Label.Text = path;
			}
		}
		public FolderSelectDialog() : base(Vector2.Zero)
		{
			BangButton.Clicked += BangValueChanged;
		}
		
		void BangValueChanged(object sender, EventArgs args)
		{
			var dialog = OSManager.GetFolderDialog();
			
			dialog.ShowDialog(Dialog);
		}
		
		void Dialog(bool b, string s)
		{
			if(b && Directory.Exists(s))
			{
				this.Label.Text = s;
				path = s;
				if(ValueChanged != null)
					ValueChanged(this, EventArgs.Empty);
			}
		}
	}
}
