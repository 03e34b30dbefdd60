/*
 * Looks up node metadata by system name, returning whether a match was found and the metadata
 * through out.
 */
using SeldaVik.API;
using SeldaVik.Runtime.Graph;
using SeldaVik.Core;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime
{
    [ComVisible(false)] // not visible to COM components
    public interface IGlobalNodeLister
    {
        bool TryFindBySystemName(string systemname, out INodeMetadata metadata);
    }
}
