/*
 * Builds reusable geometry from an array of paths at an origin, and takes geometries back through
 * Release.
 */
using SeldaVik.Hud.Base.Shapes;
using SharpDX;
using System.Runtime.InteropServices;

namespace SeldaVik.Hud.Base.Rendering
{
    [ComVisible(false)] // not visible to COM components
    public interface ICachedGeometryFactory
    {
        ICachedGeometry CreatePath(Vector2 origin, Path[] pathes);

        void Release(ICachedGeometry geometry);
    }
}
