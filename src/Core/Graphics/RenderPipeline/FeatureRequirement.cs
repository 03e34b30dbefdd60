/*
 * Three-level need for a feature: disabled, optional or required.
 */
namespace SeldaVik.Core.Graphics.RenderPipeline
{
    public enum FeatureRequirement
    {
        Disabled, Optional, Required
    }
}
