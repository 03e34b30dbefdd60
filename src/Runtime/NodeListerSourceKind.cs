using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime
{
    /// <summary>
    /// Where a lister source is read from.
    /// </summary>
    [ComVisible(false)] // not visible to COM components
    public enum NodeListerSourceKind
    {
        File,
        Memory,
        Object
    }
}
