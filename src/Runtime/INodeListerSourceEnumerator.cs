/*
 * Exposes the read-only list of sources that node listers process.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime
{
    [ComVisible(false)] // not visible to COM components
    public interface INodeListerSourceEnumerator
    {
        IReadOnlyList<NodeListerSource> Sources { get; }


    }
}
