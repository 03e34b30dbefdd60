/*
 * Clipboard access that reads and writes text and sets an image from a pointer and a length.
 */
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Core.Input
{
    [ComVisible(false)]
    public interface IClipboardService
    {
        string GetText();
        void SetText(string text);
        void SetImage(IntPtr imageData, int length);
    }
}
