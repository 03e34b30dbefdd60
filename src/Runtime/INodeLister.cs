
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime
{
    /// <summary>
    /// Turns a source into node metadata.
    /// </summary>
    [ComVisible(false)] // not visible to COM components
    public interface INodeLister
    {
        /// <summary>
        /// evaluate input and generate node metadata if query is valid
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        IReadOnlyList<INodeMetadata> Process(NodeListerSource source);
    }
}
