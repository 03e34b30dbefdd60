/*
 * Holds replaceable static hooks for the clipboard, cursor and file, folder, color and font
 * dialogs. Each default is a no-op object, so callers work without a platform backend, and a host
 * can assign real implementations.
 */
using SeldaVik.Core.Input;
using SharpDX;
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.UIKit
{
    [ComVisible(false)]
    public static class OSManager
    {
        public static IClipboardService Clipboard = new NullClipboardService();
        /// <summary>
        /// Each call to these factories creates a new dialog instance.
        /// </summary>
        public static Func<IFileDialog> GetFileDialog = () => new NullPathDialog();
        public static Func<IFileSaveDialog> GetSaveFileDialog = () => new NullPathDialog();
        public static Func<IFolderDialog> GetFolderDialog = () => new NullFolderDialog();
        public static Func<IColorDialog> GetColorDialog = () => new NullColorDialog();
        public static Func<IFontDialog> GetFontDialog = () => new NullDialog();
        public static ICursorController Cursor = new NullCursorController();

        class NullPathDialog : IFileDialog, IFileSaveDialog
        {
            public string Filter { get => ""; set { } }

            /// <summary>
            /// Null dialogs report cancellation at once: completed is invoked synchronously with
            /// false and an empty path, or with black for the color dialog.
            /// </summary>
            public void ShowDialog(string path, Action<bool, string> completed) => completed.Invoke(false, "");
        }

        class NullDialog : IFontDialog
        {
            public void ShowDialog(Action<bool, string> completed) => completed.Invoke(false, "");
        }

        class NullFolderDialog : IFolderDialog
        {
            public bool AllowCreateDirectory { get => false; set { } }

            public void ShowDialog(Action<bool, string> completed) => completed.Invoke(false, "");
        }

        class NullColorDialog : IColorDialog
        {
            public void ShowDialog(Color4 initialColor, Action<bool, Color4> completed) => completed.Invoke(false, Color4.Black);
        }  
    }
}
