/*
 * A dialog provider that never shows anything. All four getters return one shared NullDialog, and
 * each of its ShowDialog overloads calls the completion callback with false before returning.
 */
using System;

namespace SeldaVik.UIKit
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public sealed class NullDialogProvider : IDialogProvider
    {
        public IColorDialog GetColorDialog()
        {
            return nullDialog;
        }

        public IFileDialog GetFileOpenDialog()
        {
            return nullDialog;
        }

        public IFileDialog GetFileSaveDialog()
        {
            return nullDialog;
        }

        public IFontDialog GetFontDialog()
        {
            return nullDialog;
        }

        private NullDialog nullDialog = new NullDialog();

        // This class doesn't actually do anything
        private class NullDialog : IFontDialog, IColorDialog, IFileDialog, IFileSaveDialog
        {
            public string Filter { get; set; }

            public void ShowDialog(Action<bool, string> completed)
            {
                // Callers see a cancelled dialog: no path is chosen and the result string is
                // empty.
                completed(false, "");
            }

            public void ShowDialog(SharpDX.Color4 initialColor, Action<bool, SharpDX.Color4> completed)
            {
                // This overload ignores initialColor and reports black alongside the false result.
                completed(false, SharpDX.Color4.Black);
            }

            public void ShowDialog(string path, Action<bool, string> completed)
            {
                completed(false, "");
            }
        }
    }
}
