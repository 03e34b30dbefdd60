/*
 * Reads a drag-and-drop payload by format string: list the formats, test for one, then fetch its
 * object.
 */
using System.Runtime.InteropServices;
using System.Collections.Generic;

namespace SeldaVik.Core.Input
{
    [ComVisible(false)]
    public interface IDragDropDataReader
    {
        IReadOnlyList<string> DataFormats { get; }
        bool ContainsData(string format);
        object GetData(string format);
    }
}
