/*
 * Shows a file name on a label beside a button that opens the platform file dialog. It remembers
 * the chosen file along with the other files in its folder, so Next and Previous can step through
 * them and wrap at either end. The dialog callback and the Path setter both go through Dialog,
 * which makes the path relative when SetRelative is set, checks existence when MustExist is set,
 * rebuilds the sibling list and raises ValueChanged. The open flag keeps a second dialog from
 * opening while one is pending.
 */
using System;
using System.IO;
using System.Windows.Forms;
using SharpDX;
using SeldaVik.Core;
using SeldaVik.Hud.Base.Layout;
namespace SeldaVik.UIKit
{
	public class FileSelectDialog : LabelBang
	{

		string path;
		
		string dir;
		string[] otherfiles;
		int index;
		bool open;
		
		public bool MustExist =  true;
		public string ProjectPath { get; set; }
		public bool SetRelative { get; set; }
		/// <summary>
		/// Needs a path already accepted through Dialog, since otherfiles is only assigned there;
		/// with three files and index 2, the next step wraps to index 0.
		/// </summary>
		public void Next()
		{
			if(otherfiles.Length == 0) return;
			
			index ++;
			if(index == otherfiles.Length)
				index = 0;
			path = otherfiles[index];
			this.Label.Text = System.IO.Path.GetFileName(path);
			
			if(ValueChanged != null)
				ValueChanged(this, EventArgs.Empty);
		}
		public void Previous()
		{
			if(otherfiles.Length == 0) return;
			
			index --;
			if(index < 0)
				index = otherfiles.Length - 1;
			path = otherfiles[index];
			this.Label.Text = System.IO.Path.GetFileName(path);
			
			if(ValueChanged != null)
				ValueChanged(this, EventArgs.Empty);
		}
		
		public event EventHandler ValueChanged;
		
		public string Path
		{
			get
			{
				// When SetRelative is set the stored path is relative to ProjectPath, so the
				// getter rebuilds the full path.
				if(SetRelative)
					return System.IO.Path.Combine(ProjectPath, path);
				else
					return path;
			}
			set { Dialog(true, value); }
		}
		public FileSelectDialog() : this("",Vector2.Zero)
		{}
		public FileSelectDialog(string name, Vector2 origin) : base(origin)
		{
			MustExist = true;
			Name = name;
			this.BangButton.Clicked += ButtonClicked;
		}
		
		public void Open()
		{
			if(open)
				return;
				
			open = true;
			var dialog = OSManager.GetFileDialog();
			
			dialog.ShowDialog(path, Dialog);
		}
		
		void ButtonClicked(object source, EventArgs args)
		{
			Open();
		}
		
		
		void Dialog(bool b, string s)
		{
			// The conversion runs before the existence check, which rebuilds the absolute path
			// from ProjectPath.
			s = !SetRelative? s : MakeRelativePath(ProjectPath, s);
			
			if(b && (!MustExist || (System.IO.File.Exists(SetRelative? System.IO.Path.Combine(ProjectPath, s) : s))))
			{
				this.Label.Text = System.IO.Path.GetFileName(s);
				this.path = s;
				dir = path.Length > 0? System.IO.Path.GetDirectoryName(Path) : "";
				otherfiles = dir.Length > 0? Directory.GetFiles(dir) : new string[0];
				
				index = 0;
				for (int i = 0; i < otherfiles.Length; i ++)
				{
					if(otherfiles[i] == Path)
					{
						index = i;
						break;
					}
				}
				
				if(ValueChanged != null)
					ValueChanged(this, EventArgs.Empty);
			}
			
			// Cleared even when the choice is rejected, so the button can open a dialog again.
			open = false;
		}
		
		static public string MakeRelativePath(string fromPath, string toPath)
		{
			if (string.IsNullOrEmpty(fromPath)) throw new ArgumentNullException("fromPath");
			if (string.IsNullOrEmpty(toPath))   throw new ArgumentNullException("toPath");
		
			Uri fromUri = new Uri(fromPath);
			Uri toUri = new Uri(toPath);
		
			if (fromUri.Scheme != toUri.Scheme) 
				return toPath;
		
			var relativeUri = fromUri.MakeRelativeUri(toUri);
			var relativePath = Uri.UnescapeDataString(relativeUri.ToString());
		
			if (toUri.Scheme.Equals("file", StringComparison.InvariantCultureIgnoreCase))
			{
				relativePath = relativePath.Replace(System.IO.Path.AltDirectorySeparatorChar, System.IO.Path.DirectorySeparatorChar);
			}
		
			return relativePath;
		}
		
	}
}
