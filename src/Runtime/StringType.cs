/*
 * Editing modes for string values: plain and multiline text, file, save file, folder, font, choice
 * and keyed choice.
 */
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime
{
    [ComVisible(false)] // not visible to COM components
    public enum StringType
    {
        String,
        File,
        FileSave,
        Folder,
        Multiline,
        Font,
        Choice,
        KeyedChoice
    }
}
