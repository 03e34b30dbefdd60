/*
 * A button that opens the platform save-file dialog with its Filter and records the chosen path
 * even if the file does not exist yet, since MustExist starts false. Dialog accepts the path and
 * makes it relative to ProjectPath when SetRelative is set. It also lists the folder's files so
 * Next and Previous can cycle through them with wrap-around, and then raises ValueChanged.
 */
using System;
using System.IO;
using SharpDX;
using SeldaVik.Hud.Base.Layout;

namespace SeldaVik.UIKit
{
	public class FileSelectDialogSaveBang : BangButton
	{
		string path;
		string dir;
		string[] otherfiles;
		int index;
		bool open;
		
		public bool MustExist =  false;
		public string ProjectPath { get; set; }
		public bool SetRelative { get; set; }
		public string Filter { get; set; }
		
		public void Next()
		{
			if(otherfiles.Length == 0) return;
			
			index ++;
			if(index == otherfiles.Length)
				index = 0;
			path = otherfiles[index];
			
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
			
			if(ValueChanged != null)
				ValueChanged(this, EventArgs.Empty);
		}
		
		public event EventHandler ValueChanged;
		
		public string Path
		{
			get
			{
				if(SetRelative)
					return System.IO.Path.Combine(ProjectPath, path);
				else
					return path;
			}
			set { Dialog(true, value); }
		}
		/// <summary>
		/// Only this parameterless constructor sets Filter to empty; the two-argument constructor
		/// leaves it null.
		/// </summary>
		public FileSelectDialogSaveBang() : this("",Vector2.Zero)
		{
			Filter = "";
		}
		public FileSelectDialogSaveBang(string name, Vector2 origin)
		{
			MustExist = false;
			Name = name;
			Clicked += ButtonClicked;
		}
		
		public void Open()
		{
			if(open)
				return;
				
			open = true;
			var dialog = OSManager.GetSaveFileDialog();
			dialog.Filter = Filter;
			dialog.ShowDialog(path, Dialog);
		}
		
		void ButtonClicked(object source, EventArgs args)
		{
			Open();
		}
		
		void Dialog(bool b, string s)
		{
			// MakeRelativePath throws on an empty ProjectPath or an empty choice, so SetRelative
			// needs ProjectPath set beforehand.
			s = !SetRelative? s : MakeRelativePath(ProjectPath, s);
			
			if(b && (!MustExist || (System.IO.File.Exists(SetRelative? System.IO.Path.Combine(ProjectPath, s) : s))))
			{
				this.path = s;
				// An empty path leaves dir and the sibling list empty, so Next and Previous then
				// do nothing.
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
			
			// Cleared on both accept and cancel so the next click can open a new dialog.
			open = false;
		}
		
		static public string MakeRelativePath(string fromPath, string toPath)
		{
			if (string.IsNullOrEmpty(fromPath)) throw new ArgumentNullException("fromPath");
			if (string.IsNullOrEmpty(toPath))   throw new ArgumentNullException("toPath");
		
			Uri fromUri = new Uri(fromPath);
			Uri toUri = new Uri(toPath);
		
			// A different scheme means there is no relative form, so the path is returned
			// unchanged.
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
