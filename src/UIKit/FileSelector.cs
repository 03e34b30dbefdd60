/*
 * Lets the user pick a file path. A horizontal panel shows a button and a label with the current
 * path. A click opens either the save or the open dialog from OSManager, passing the current Value
 * and Filter. The dialog reports back through Processed, which updates Value and the label and
 * raises ValueChanged only when the chosen path differs.
 */
using System;
using System.Collections.Generic;

namespace SeldaVik.UIKit
{
    using Core.Input;
    using Hud.Base.Layout;
    using SharpDX;

    [System.Runtime.InteropServices.ComVisible(false)]public class FileSelector : StackPanel,IFocusableCollection
    {
        /// <summary>
        /// Setting Value directly neither updates the label nor raises ValueChanged; only a dialog
        /// result does.
        /// </summary>
        public string Value { get; set; }
     
        private BangButton bang;
        private Label label;

        private IFileDialog fdlg;
        private IFileSaveDialog sdlg;
        private bool save;

        public event FileSelectorEventHandler ValueChanged;

        public FileSelector(string defaultValue,bool save=false)
            :this("",Vector2.Zero,defaultValue,save)
        {
        }


        public FileSelector(string name, Vector2 origin, string defaultValue,bool save=false)
            : base(origin,Orientation.Horizontal)
        {
            this.Value = defaultValue;
            this.Name = name;
            bang = new BangButton();
            label = new Label("", 0, 0, Value);
            label.DrawBackGround = false;
            label.Brush = eCustomBrush.WidgetBackground;
            this.AddChildren(true, bang, label);
            fdlg = OSManager.GetFileDialog();
            sdlg = OSManager.GetSaveFileDialog();

            bang.Clicked += ButtonClicked;
            this.save = save;
            this.Filter = "All files (*.*)|*.*";
        }

        public string DefaultDirectory { get; set; }
        public bool UseDefaultDirectory { get; set; }
        public string Filter { get; set; }
        /// <summary>
        /// Only the button takes part in focus; the label is skipped.
        /// </summary>
        public IEnumerable<IUIElement> FocusableItems
        {
            get
            {
                yield return this.bang;
            }
        }

        private void Processed(bool result, string path)
        {
            // A false result leaves Value, the label and listeners untouched.
            if (result)
            {
                // With UseDefaultDirectory set, the chosen path is stored relative to
                // DefaultDirectory, which has a backslash appended first.
                if (UseDefaultDirectory)
                {
                    path = System.IO.PathNetCore.GetRelativePath(DefaultDirectory + "\\", path);
                }

                if (Value != path)
                {
                    Value = path;
                    label.Text = Value;
                    if (ValueChanged != null) ValueChanged(this, new ControlEventArgs<FileSelector>(this));
                }
            }
        }

        private void ButtonClicked(object source, EventArgs args)
        {
            if (save)
            {
                sdlg.Filter = Filter;
                sdlg.ShowDialog(Value, Processed);
            }
            else
            {
                fdlg.Filter = Filter;
                fdlg.ShowDialog(Value, Processed);
            }
        }
    }
}
