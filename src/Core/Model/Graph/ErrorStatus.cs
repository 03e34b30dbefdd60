/*
 * Status levels for graph items, coded 0 to 2: none, warning or error.
 */
using System.Runtime.InteropServices;

namespace SeldaVik.Core.Model.Graph
{
    [ComVisible(false)]
    public enum ErrorStatus
    {
        None = 0x00,
        Warning = 0x01,
        Error = 0x02
    }
}
