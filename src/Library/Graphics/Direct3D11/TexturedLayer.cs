/*
 * Builds a render-layer command that draws one geometry with a sampled texture, a tint color and a
 * texture-coordinate transform. The constructor builds a ResourceBindingTable once: the color
 * buffer on the pixel stage, the transform buffer on the vertex stage, and one shader-resource and
 * one sampler entry on the pixel stage. Draw writes both buffers, fills the texture and sampler
 * slots, attaches the table, draws and then detaches it. SolidColor caches its inputs, including
 * an enabled flag that makes Draw do nothing when false. Dispose releases the shaders, the table
 * and both buffers.
 */
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using LayerRenderer = SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using SharpDX.Direct3D11;
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    [ComVisible(false)]
    public class TexturedLayer : IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private GeometryBindingContext bindingContext;
        private PipelineState pipeline;
        private DynamicConstantBuffer colorBuffer;
        private DynamicConstantBuffer ttBuffer;
        private TexturedShaders shaders;
        /// <summary>
        /// Built from the native pointers of colorBuffer and ttBuffer, so both buffers must exist
        /// before the table and live as long as it.
        /// </summary>
        private ResourceBindingTable resourceTable;

        // cached input values
        private RenderState renderState;

        private Geometry geometry;
        private SamplerState samplerState;
        private Matrix transform;
        /// <summary>
        /// Texture transform as given to SolidColor, kept untiled and untransposed; Draw works on a
        /// copy.
        /// </summary>
        private Matrix tt;
        private Texture2dReadView textureReadView;
        private Color4 color;
        /// <summary>
        /// When false Draw skips everything, including state pushes.
        /// </summary>
        private bool enabled;

        public TexturedLayer(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;
            if (shaders == null)
            {
                shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<TexturedShaders>(SchaderCollectionStorage.Default);
            }
            pipeline = shaders.GetPipelineState_Sample_Transform_UV(out bindingContext);
            colorBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Color4>();
            ttBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Matrix>();
            // The two constant buffers are fixed in the table here; only the texture and sampler
            // slots are set per draw.
            resourceTable = new ResourceBindingTableBuilder()
                .AddStaticConstantBufferEntry(colorBuffer.NativePointer, 0, ResourceBindingStageFlags.Pixel)
                .AddStaticConstantBufferEntry(ttBuffer.NativePointer, 0, ResourceBindingStageFlags.Vertex)
                .AddShaderResourcesEntry(0, 1, ResourceBindingStageFlags.Pixel)
                .AddSamplerEntry(0, 1, ResourceBindingStageFlags.Pixel)
                .Build();
        }

        /// <summary>
        /// Sets textured parameters
        /// </summary>
        /// <param name="renderState">link a render state node</param>
        /// <param name="geometry">the geometry</param>
        /// <param name="transform">a world transform matrix</param>
        /// <param name="textureTransform">the texture transform in space uv</param>
        [Metadata("flt.library.graphics.direct3d11.layers.drawtextured", "DrawTextured", "Direct3D11", SubCategory = "RenderLayers", Author = "daldetro", Help = "")]
        [Operator(false)]
        public LayerRenderer.RenderLayerItem SolidColor(RenderState renderState, Geometry geometry, Matrix transform, Matrix textureTransform, Texture2dReadView textureView, SamplerState samplerState, [Default(1f)] Color4 color, bool enabled = true)
        {
            this.renderState = renderState;
            this.geometry = geometry;
            this.color = color;
            this.textureReadView = textureView;
            this.transform = transform;
            this.tt = textureTransform;
            this.samplerState = samplerState;
            this.enabled = enabled;

            return LayerRenderer.RenderLayerItem.Command("Draw Textured", Draw);
        }

        private void Draw(LayerRenderer.RenderLayerContext layerContext)
        {
            // Both a geometry and the enabled flag are required before anything is bound.
            if (geometry != null && enabled)
            {
                var graphicsContext = layerContext.GraphicsContext;
                if (graphicsContext.TryAttachGeometry(geometry, bindingContext))
                {
                    if (renderState != null)
                        graphicsContext.PushState(renderState);

                    graphicsContext.SetPipelineState(pipeline);

                    layerContext.SetWorldMatrix(graphicsContext, ref transform);

                    Color4 psData = color;
                    // A copy is scaled so the cached color stays unchanged: color alpha 0.8 with
                    // layer opacity 0.5 uploads alpha 0.4.
                    psData.Alpha *= layerContext.Opacity;
                    graphicsContext.WriteConstantBuffer<Color4>(colorBuffer, ref psData);

                    // The local copy shadows the field, so tiling and transposing affect only what
                    // is uploaded.
                    var tt = this.tt;
                    TextureTiling.ApplyToMatrix(ref tt);
                    tt.Transpose();
                    graphicsContext.WriteConstantBuffer<Matrix>(ttBuffer, ref tt);

                    // Without a sampler the device's LinearMirror preset is bound in its place.
                    if (samplerState != null)
                        resourceTable.SetSampler(0, 0, samplerState.NativePointer);
                    else
                        resourceTable.SetSampler(0, 0, graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearMirror).NativePointer);
                    // A null texture view writes IntPtr.Zero into the shader-resource slot.
                    resourceTable.SetShaderResource(0, 0, textureReadView == null ? IntPtr.Zero : textureReadView.View.NativePointer);
                    // Attached after both slots are filled, so the table carries this draw's
                    // texture and sampler.
                    graphicsContext.ResourceBindings.AttachTable(ref resourceTable);

                    geometry.Draw(graphicsContext);

                    if (renderState != null)
                        graphicsContext.PopState();
                    // Detached after the render state is popped, so the table is attached only
                    // around this one draw.
                    graphicsContext.ResourceBindings.DetachTable(ref resourceTable);
                }
            }
        }

        /// <summary>
        /// Disposes the table before the buffers whose pointers it holds.
        /// </summary>
        public void Dispose()
        {
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
            SeldaVik.Core.Utilities.SafeDispose(ref resourceTable);
            SeldaVik.Core.Utilities.SafeDispose(ref colorBuffer);
            SeldaVik.Core.Utilities.SafeDispose(ref ttBuffer);
        }
    }
}
