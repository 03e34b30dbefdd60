/*
 * Whether a content item is embedded or stored as a flat file.
 */
using System.Runtime.InteropServices;

namespace SeldaVik.Core.Library
{
    [ComVisible(false)]
    public enum ContentItemLocation
    {
        Embedded, FlatFile
    }
}
