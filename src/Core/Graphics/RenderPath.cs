/*
 * Selectable render path: forward, deferred, or unlit drawn solid or as wireframe.
 */
namespace SeldaVik.Core.Graphics
{
    public enum RenderPath
    {
        Forward, Deferred,
        Unlit, UnlitWireframe
    }
}
