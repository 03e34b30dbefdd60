/*
 * Isolated or shared storage for a shader collection factory, each with a forced variant.
 */
using System.Runtime.InteropServices;

namespace SeldaVik.Core.Graphics
{
    [ComVisible(false)]
    public enum ShaderCollectionFactoryStorage
    {
        Isolated, Shared, ForceIsolated, ForceShared
    }
}
