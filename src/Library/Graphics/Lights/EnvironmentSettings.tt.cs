/*
 * Two static node functions pack loose parameters into scene settings objects. JoinFog builds
 * SceneFogSettings, and Options builds SceneRenderOptions. Each copies its arguments into a new
 * object without checking or deriving any value.
 */
using System.Runtime.InteropServices;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Attributes;
using SharpDX;

namespace SeldaVik.Library.Graphics.Lights
{
    [FunctionLibrary("EnvironmentSettings")]
    [ComVisible(false)]
    public static class EnvironmentSettings
    {
        [Metadata(
            "flt.library.graphics.environment.fog.join",
            "FogSettings",
            "Join",
            SubCategory = "",
            Author = "jdoe")]
        [Operator(false)]
        public static SceneFogSettings JoinFog(
            [Default(1, 1, 1, 1)]
            Color4 color,
            float start = 1f,
            float density = 1f,
            float planeToDistanceFactor = 0f
            )
        {

            // planeToDistanceFactor goes into the DepthToDistanceFoctor property, and start goes
            // into StartDistance. With all defaults the fog is opaque white, starts at 1, has
            // density 1 and factor 0.
            return new SceneFogSettings
            {
                Color = color,
                Density = density,
                DepthToDistanceFoctor = planeToDistanceFactor,
                StartDistance = start
            };
        }

    }
}

namespace SeldaVik.Library.Graphics.Lights
{
    /// <summary>
    /// This class uses the same FunctionLibrary name as EnvironmentSettings above, although it
    /// builds render options rather than fog.
    /// </summary>
    [FunctionLibrary("EnvironmentSettings")]
    [ComVisible(false)]
    public static class RenderOptions
    {
        [Metadata(
            "flt.library.graphics.renderoptions.join",
            "RenderOptions",
            "Join",
            SubCategory = "",
            Author = "jdoe")]
        [Operator(false)]
        public static SceneRenderOptions Options(
            RenderPath renderPath,
            PointLightOptimization pointLightOptimization,
            bool enableDepthPrepass,
            MsaaSampleCount editorMsaaLevel
            )
        {

            // editorMsaaLevel is stored as EditorSampleCount and renderPath as
            // PrefferedRenderPath. No combination of options is checked here.
            return new SceneRenderOptions
            {
                PrefferedRenderPath = renderPath,
                PointLightOptimization = pointLightOptimization,
                EnableDepthPrepass = enableDepthPrepass,
                EditorSampleCount = editorMsaaLevel
            };
        }

    }

}
