/*
 * Callback that receives a geometry modifier context and returns nothing.
 */
namespace SeldaVik.Graphics.Direct3D11.GpuGeometry
{
    public delegate void GeometryModifierDelegate(GeometryModifierContext modifierContext);
}
