/*
 * Storage preference for a shader collection: default, prefer isolated or prefer shared.
 */
using System.Runtime.InteropServices;

namespace SeldaVik.Core.Graphics
{
    [ComVisible(false)]
    public enum SchaderCollectionStorage
    {
        Default,
        PreferIsolated,
        PreferShared
    }
}
