/*
 * Hides platform dialogs behind a provider that hands out color, file open, file save and font
 * dialogs. Every dialog reports its result through a completion callback instead of a return
 * value: the bool gives the outcome and the second argument carries the chosen path, font name or
 * color. Filters on file dialogs are set before ShowDialog is called.
 */
using System;

namespace SeldaVik.UIKit
{
    public interface IDialogProvider
    {
        IColorDialog GetColorDialog();
        IFileDialog GetFileOpenDialog();
        /// <summary>
        /// The save dialog comes back as IFileDialog, not IFileSaveDialog, even though both declare
        /// the same members.
        /// </summary>
        IFileDialog GetFileSaveDialog();
        IFontDialog GetFontDialog();
    }

    public interface IFileDialog
    {
        string Filter { get; set; }
        /// <summary>
        /// The path argument gives the starting location; the callback receives the outcome flag
        /// and the selected path.
        /// </summary>
        void ShowDialog(string path, Action<bool, string> completed);
    }

    public interface IFileSaveDialog
    {
        string Filter { get; set; }
        void ShowDialog(string path, Action<bool, string> completed);
    }

    public interface IColorDialog
    {
        void ShowDialog(SharpDX.Color4 initialColor, Action<bool, SharpDX.Color4> completed);
    }

    /// <summary>
    /// The provider has no getter for folder dialogs, so they are obtained some other way.
    /// </summary>
    public interface IFolderDialog
    {
        void ShowDialog(Action<bool, string> completed);

        bool AllowCreateDirectory { get; set; }

    }

    public interface IFontDialog
    {
        void ShowDialog(Action<bool, string> completed);
    }

}
