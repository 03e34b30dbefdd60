using System;

namespace SeldaVik.Core.Input
{
    /// <summary>
    /// A clipboard that holds nothing: it returns empty text and drops what it is given.
    /// </summary>
    public sealed class NullClipboardService : IClipboardService
    {
        public string GetText()
        {
            return string.Empty;
        }

        public void SetText(string text)
        { }

        public void SetImage(IntPtr imageData, int length)
        { }
    }
}
