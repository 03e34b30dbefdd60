/*
 * Per-scene render switches covering the depth prepass, HDR preference, point light optimization,
 * preferred path, forced unlit, post-processing, editor layers and the editor MSAA count.
 */
using SeldaVik.Core.Attributes;
using System.Windows.Markup;

namespace SeldaVik.Core.Graphics
{
    public struct SceneRenderOptions
    {
        public bool EnableDepthPrepass;
        public bool PreferHdr;
        public PointLightOptimization PointLightOptimization;
        public RenderPath PrefferedRenderPath;
        public bool ForceUnlit;

        /// <summary>
        /// The C# default for this bool stays false, and only code that reads the Default attribute
        /// sees true; the same holds for the next flag.
        /// </summary>
        [Default(true)]
        public bool EnablePostProcessors;

        [Default(true)]
        public bool AutoOrderPostProcessors;

        public bool DisableEditorLayers;
        public MsaaSampleCount EditorSampleCount;
    }
}
