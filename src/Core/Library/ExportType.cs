/*
 * How an item is exported: ignored, embedded, or written as a flat file.
 */
using System.Runtime.InteropServices;

namespace SeldaVik.Core.Library
{
    [ComVisible(false)]
    public enum ExportType
    {
        Ignore,

        Embedded,

        FlatFile
    }
}
