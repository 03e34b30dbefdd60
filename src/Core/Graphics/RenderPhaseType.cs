/*
 * Names the render phases, from G-buffer and forward through shadow map and reflection to the
 * packed UV map.
 */
namespace SeldaVik.Core.Graphics
{
    public enum RenderPhaseType
    {
        GBuffer, Forward, Alpha, Editor, ShadowMap, DepthPrepass, Environment,
        Reflection, UVMapPacked
    }
}
