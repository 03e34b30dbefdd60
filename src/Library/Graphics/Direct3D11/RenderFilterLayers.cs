using SharpDX;
using SharpDX.Direct3D11;
using SeldaVik.Core.Collections;
using SeldaVik.Graphics.Direct3D11;
using LayerRenderer = SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Runtime.Attributes;
using System.Runtime.InteropServices;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    /// <summary>
    /// One filter node backs four operators. Each call overwrites the shared fields, so only the
    /// last operator called on an instance decides the behaviour of every item it returned.
    /// </summary>
    [ServiceImporter]
    [ComVisible(false)]
    public class RenderFilterLayers
    {
        Direct3D11GraphicsDevice graphicsDevice;

        Spread<LayerRenderer.RenderLayerItem> parentLayers;
        bool enabled;
        SeldaVik.Core.Graphics.RenderPhaseType phaseType;

        public RenderFilterLayers(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new System.ArgumentNullException("graphicsDevice");
            this.graphicsDevice = graphicsDevice;
        }

        /// <summary>
        /// Renders the collection of parent layers.
        /// Renders nothing if not in shadow-map render phase, otherwise renders all.
        /// </summary>
        /// <param name="parentLayers">The layer collections to render.</param>
        /// <param name="castShadows">if set to <c>true</c>, renders only in the shadow-map render phase; otherwise renders nothing.</param>
        /// <returns></returns>
        [Metadata("flt.library.graphics.direct3d11.layers.shadowonly", "ShadowsOnly", "Direct3D11", SubCategory = "RenderLayers", Author = "daldetro", Help = "")]
        [Operator(false)]
        public LayerRenderer.RenderLayerItem DepthOnly(
            Spread<LayerRenderer.RenderLayerItem> parentLayers,
            bool castShadows = true)
        {
            this.parentLayers = parentLayers;
            this.enabled = castShadows;
            // Uses the unique path: the layers appear in the shadow-map phase only when
            // castShadows is true, and never in any other phase.
            this.phaseType = SeldaVik.Core.Graphics.RenderPhaseType.ShadowMap;

            // Group, not Command, with ApplyUnique, so the children are skipped in every phase but
            // the shadow map.
            return LayerRenderer.RenderLayerItem.Group("Shadow Only", ApplyUnique);
        }

        /// <summary>
        /// Sets whether the geometry is rendered during the shadowmap phase.      
        /// Disabled: Renders nothing during shadowmap phase, otherwise renders all.
        /// Enabled: Renders during all phases.
        /// </summary>
        /// <param name="parentLayers">The layer collections to render.</param>
        /// <param name="castShadows">if set to <c>true</c>, also renders in the shadow-map render phase.</param>
        /// <returns></returns>
        [Metadata("flt.library.graphics.direct3d11.layers.castshadows", "CastShadows", "Direct3D11", SubCategory = "RenderLayers", Author = "daldetro", Help = "")]
        [Operator(false)]
        public LayerRenderer.RenderLayerItem CastShadows(
            Spread<LayerRenderer.RenderLayerItem> parentLayers,
            bool castShadows = true)
        {
            this.parentLayers = parentLayers;
            this.enabled = castShadows;
            this.phaseType = SeldaVik.Core.Graphics.RenderPhaseType.ShadowMap;

            return LayerRenderer.RenderLayerItem.Group("Cast Shadow Filter", Apply);
        }

        /// <summary>
        /// Sets whether the geometry is rendered during the reflection phase.      
        /// Disabled: Renders nothing during reflection phase, otherwise renders all.
        /// Enabled: Renders during all phases.
        /// </summary>
        /// <param name="parentLayers">The layer collections to render.</param>
        /// <param name="castReflections">if set to <c>true</c>, also renders in the reflection render phase.</param>
        /// <returns></returns>
        [Metadata("flt.library.graphics.direct3d11.layers.castreflections", "CastReflections", "Direct3D11", SubCategory = "RenderLayers", Author = "daldetro", Help = "")]
        [Operator(false)]
        public LayerRenderer.RenderLayerItem CastReflections(
            Spread<LayerRenderer.RenderLayerItem> parentLayers,
            bool castReflections = true)
        {
            this.parentLayers = parentLayers;
            this.enabled = castReflections;
            this.phaseType = SeldaVik.Core.Graphics.RenderPhaseType.Reflection;

            return LayerRenderer.RenderLayerItem.Group("Cast Reflection Filter", Apply);
        }

        /// <summary>
        /// Sets whether the geometry is rendered during the environment phase.      
        /// Disabled: Renders nothing during environment phase, otherwise renders all.
        /// Enabled: Renders during all phases.
        /// </summary>
        /// <param name="parentLayers">The layer collections to render.</param>
        /// <param name="castEnvironment">if set to <c>true</c>, also renders in the environment render phase.</param>
        /// <returns></returns>
        [Metadata("flt.library.graphics.direct3d11.layers.castenvironment", "CastEnvironment", "Direct3D11", SubCategory = "RenderLayers", Author = "daldetro", Help = "")]
        [Operator(false)]
        public LayerRenderer.RenderLayerItem CastEnvironment(
            Spread<LayerRenderer.RenderLayerItem> parentLayers,
            bool castEnvironment = true)
        {
            this.parentLayers = parentLayers;
            this.enabled = castEnvironment;
            this.phaseType = SeldaVik.Core.Graphics.RenderPhaseType.Environment;

            return LayerRenderer.RenderLayerItem.Group("Cast Environment Filter", Apply);
        }

        /// <summary>
        /// In the configured phase the layers render only when enabled; in every other phase they
        /// always render, so disabling removes them from that one phase alone.
        /// </summary>
        void Apply(LayerRenderer.RenderLayerContext layerContext)
        {
            if (layerContext.RenderPhase == phaseType)
            {
                if (enabled)
                    LayerRenderer.RenderLayerExtensionMethods
                        .RenderAll(parentLayers, graphicsDevice.CommandEncoder, layerContext);
            }
            else
            {
                LayerRenderer.RenderLayerExtensionMethods
                    .RenderAll(parentLayers, graphicsDevice.CommandEncoder, layerContext);
            }
        }

        /// <summary>
        /// The opposite of Apply: nothing renders outside the configured phase, and inside it only
        /// when enabled.
        /// </summary>
        void ApplyUnique(LayerRenderer.RenderLayerContext layerContext)
        {
            if (layerContext.RenderPhase == phaseType && enabled)
                LayerRenderer.RenderLayerExtensionMethods
                        .RenderAll(parentLayers, graphicsDevice.CommandEncoder, layerContext);
        }
    }

}
