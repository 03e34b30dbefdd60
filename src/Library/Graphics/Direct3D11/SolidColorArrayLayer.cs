/*
 * Sets up a render-layer command that draws a spread of geometries in solid colors. The
 * constructor builds the shader collection, a matching pipeline state and binding context, a
 * constant buffer sized for one Color4, and a resource binding table holding that buffer at pixel
 * slot 0. SolidColor stores its inputs and returns a command bound to Draw, so the geometry,
 * transforms and colors are read only when that command runs. Dispose releases the shaders and
 * disposes the buffer and the table.
 */
using SharpDX;
using SharpDX.Direct3D11;
using Buffer = SharpDX.Direct3D11.Buffer;
using Utilities = SeldaVik.Core.Utilities;
using SeldaVik.Core.Collections;
using SeldaVik.Graphics.Direct3D11;
using LayerRenderer = SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Runtime.Attributes;
using System.Runtime.InteropServices;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    [ComVisible(false)]
    public partial class SolidColorArrayLayer : System.IDisposable
    {
        Direct3D11GraphicsDevice graphicsDevice;

        GeometryBindingContext bindingContext;
        /// <summary>
        /// Pipeline and binding context come from one call, so the geometry binding matches the
        /// pipeline.
        /// </summary>
        PipelineState pipeline;
        ResourceBindingTable resourceTable;

        /// <summary>
        /// Sized for a single Color4.
        /// </summary>
        DynamicConstantBuffer colorBuffer;

        SolidColorShaders shaders;
        RenderState renderState;
        Spread<Geometry> geometry;
        Spread<Matrix> transforms;
        Spread<Color4> color;
        bool disableZeroAlpha;

        public SolidColorArrayLayer(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new System.ArgumentNullException("graphicsDevice");
            this.graphicsDevice = graphicsDevice;

            shaders = this.graphicsDevice.ShaderCollectionFactory
                .CreateShaderCollection<SolidColorShaders>(SeldaVik.Core.Graphics.SchaderCollectionStorage.Default);
            pipeline = shaders.GetPipelineState(out bindingContext);

            colorBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Color4>();

            // The table holds the buffer's native pointer, so it is only usable while colorBuffer
            // stays alive; both are disposed together in Dispose.
            var resourceBuilder = new ResourceBindingTableBuilder()
                .AddStaticConstantBufferEntry(colorBuffer.NativePointer, 0, ResourceBindingStageFlags.Pixel);
            resourceTable = resourceBuilder.Build();
        }

        /// <summary>
        /// Renders the collection of geometries with the transform.
        /// The geometery is transformed into world-coordinates.
        /// </summary>
        /// <param name="renderState">The renderstate to apply.</param>
        /// <param name="geometry">The geometries to draw.</param>
        /// <param name="transform">The transforms to apply to each geometry.</param>
        /// <param name="color">The color.</param>
        /// <param name="disableZeroAlpha">if set to <c>true</c> disables the layer when alpha component is zero.</param>
        /// <returns></returns>
        [Metadata("flt.library.graphics.direct3d11.layers.solidcolorarray", "SolidColorArray", "Direct3D11", SubCategory = "RenderLayers", Author = "daldetro", Help = "")]
        [Operator(false)]
        public LayerRenderer.RenderLayerItem SolidColor(
            RenderState renderState, 
            Spread<Geometry> geometry,
            Spread<Matrix> transform,
            [SeldaVik.Core.Attributes.Default(1f)] Spread<Color4> color,
            bool disableZeroAlpha = false)
        {
            // Only stored here; each later call replaces what the returned command draws.
            this.renderState = renderState;
            this.geometry = geometry;
            this.transforms = transform;
            this.color = color;
            this.disableZeroAlpha = disableZeroAlpha;

            return LayerRenderer.RenderLayerItem.Command("Draw Solid Color Array", Draw);
        }

        public void Dispose()
        {
            // Releases the shader collection back to the factory, then disposes the buffer and the
            // table that refers to it.
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
            Utilities.SafeDispose(ref colorBuffer);
            Utilities.SafeDispose(ref resourceTable);
        }
    }

}
