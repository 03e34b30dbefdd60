/*
 * Builds a render-layer command that draws the normals of a spread of geometries through a
 * NormalsDrawer. The constructor creates the normals shader collection and gives it to the drawer,
 * which is then reused for every draw. SolidColor copies the normal space and the zero-to-one
 * setting straight onto the drawer, stores the rest and returns a command bound to Draw. When that
 * command runs, Draw skips everything if disabled, otherwise wraps the drawer's array draw in an
 * optional render-state push and pop.
 */
using SharpDX;
using SharpDX.Direct3D11;
using SeldaVik.Core.Collections;
using SeldaVik.Graphics.Direct3D11;
using LayerRenderer = SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Runtime.Attributes;
using System.Runtime.InteropServices;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    [ComVisible(false)]
    public class NormalsLayerArray : System.IDisposable
    {
        Direct3D11GraphicsDevice graphicsDevice;      
        NormalsShaders normalsShaders;
        /// <summary>
        /// Created once in the constructor and shares the shader collection held above.
        /// </summary>
        NormalsDrawer normalsDrawer;

        RenderState renderState;
        Spread<Geometry> geometry;
        Spread<Matrix> transform;
        bool flatNormals;
        bool enabled;

        public NormalsLayerArray(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new System.ArgumentNullException("graphicsDevice");
            this.graphicsDevice = graphicsDevice;

            normalsShaders = graphicsDevice.ShaderCollectionFactory
                .CreateShaderCollection<NormalsShaders>(SeldaVik.Core.Graphics.SchaderCollectionStorage.Default);

            normalsDrawer = new NormalsDrawer(this.graphicsDevice, normalsShaders);
        }

        /// <summary>
        /// Renders the collection of geometries with the transform.
        /// </summary>
        /// <param name="renderState">The renderstate to apply.</param>
        /// <param name="geometry">The geometries to draw.</param>
        /// <param name="transform">The transforms to apply to each geometry.</param>
        /// <param name="normalSpace">The coordinate-space of the normals.</param>
        /// <param name="normalizeZeroOne">if set to <c>true</c>, then normalize the range 0-1 else -1-1.</param>
        /// <param name="flatNormals">The flat normals flag.</param>
        /// <param name="enabled">if set to <c>true</c> this layer will be added.</param>
        /// <returns></returns>
        [Metadata("flt.library.graphics.direct3d11.layers.drawnormals", "DrawNormals", "Direct3D11", SubCategory = "RenderLayers", Author = "daldetro", Help = "")]
        [Operator(false)]
        public LayerRenderer.RenderLayerItem SolidColor(
            RenderState renderState, 
            Spread<Geometry> geometry,
            Spread<Matrix> transform,
            NormalSpace normalSpace,
            [SeldaVik.Core.Attributes.Default(true)] bool normalizeZeroOne,
            bool flatNormals = false,
            bool enabled = true)
        {
            this.renderState = renderState;
            this.geometry = geometry;
            this.transform = transform;
            // These two settings live on the drawer itself rather than in fields here, so the
            // values from the latest call are the ones Draw uses.
            this.normalsDrawer.NormalSpace = normalSpace;
            this.normalsDrawer.NormalizeZeroOne = normalizeZeroOne;
            this.flatNormals = flatNormals;
            this.enabled = enabled;
          
            return LayerRenderer.RenderLayerItem.Command("Draw Normals", Draw);
        }

        void Draw(LayerRenderer.RenderLayerContext layerContext)
        {
            // A disabled layer still yields a command; it returns before touching any state.
            if (!enabled)
                return;

            var ctx = layerContext.GraphicsContext;

            // One push and pop bracket the whole array, so the state is restored once all slices
            // are drawn.
            if (renderState != null)
                ctx.PushState(renderState);

            // All slices go to the drawer in one call together with the flat-normals flag.
            normalsDrawer.DrawArray(layerContext, geometry, transform, flatNormals);

            if (renderState != null)
                ctx.PopState();
        }

        public void Dispose()
        {
            // Releases the shader collection acquired in the constructor.
            graphicsDevice.ShaderCollectionFactory.Release(normalsShaders);
        }
    }

}
