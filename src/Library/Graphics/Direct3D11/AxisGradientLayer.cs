/*
 * Builds a render-layer command that draws each geometry in a spread with a one-dimensional
 * texture laid along a chosen axis. The constructor creates the shader collection and a two-float
 * constant buffer. SolidColor only stores its inputs and returns a command wrapping Draw, so the
 * stored spreads are read later, when the layer renderer runs that command. Draw binds the
 * constant buffer and a sampler once, then for each slice attaches the geometry, picks the
 * pipeline for that slice's axis, sets the world matrix, writes scale and offset, binds the
 * texture and draws.
 */
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using Buffer = SharpDX.Direct3D11.Buffer;
using Utilities = SeldaVik.Core.Utilities;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SceneRenderer = SeldaVik.Graphics.Direct3D11.SceneRenderer;
using LayerRenderer = SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Runtime.Attributes;
using Color = System.Drawing.Color;
using System.Runtime.InteropServices;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    [ComVisible(false)]
    public class AxisGradientLayer : System.IDisposable
    {
        /// <summary>
        /// Kept for the sampler-preset fallback in Draw and for releasing the shaders in Dispose.
        /// </summary>
        Direct3D11GraphicsDevice graphicsDevice;
        GeometryBindingContext bindingContext;
        /// <summary>
        /// Holds one Vector2 of (scale, offset), rewritten for every slice in Draw and bound to
        /// pixel constant slot 0.
        /// </summary>
        DynamicConstantBuffer dataBuffer;

        /// <summary>
        /// Source of both the geometry binding context and the per-axis pipelines.
        /// </summary>
        SceneRenderer.AxisGradientShaders shaders;
        RenderState renderState;
        SamplerState samplerState;

        /// <summary>
        /// The spreads and states below are set by each SolidColor call and read only when Draw
        /// runs.
        /// </summary>
        Spread<Geometry> geometry;

        Spread<Matrix> transform;
        Spread<Texture1dReadView> textureReadView;
        Spread<SeldaVik.Core.Maths.Axis> axis;

        Spread<float> offset;
        Spread<float> scale;

        public AxisGradientLayer(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new System.ArgumentNullException("graphicsDevice");
            this.graphicsDevice = graphicsDevice;

            shaders = graphicsDevice.ShaderCollectionFactory
                .CreateShaderCollection<SceneRenderer.AxisGradientShaders>(SchaderCollectionStorage.Default);

            // Sized for a Vector2 so it matches the two floats written per slice in Draw.
            dataBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Vector2>();

            // Used in Draw when attaching each geometry, so the geometry is bound against this
            // shader collection.
            bindingContext = shaders.BindingContext;
        }

        /// <summary>
        /// Renders the collection of geometries with the transform and texture.
        /// The geometery is mapped in 3d-space against the texture along the defined axis.
        /// The geometry is not transformed into world-coordinates.
        /// </summary>
        /// <param name="renderState">The renderstate to apply.</param>
        /// <param name="geometry">The geometries to draw.</param>
        /// <param name="transform">The transforms to apply to each geometry.</param>
        /// <param name="textureView">The texture to draw over the geometries.</param>
        /// <param name="samplerState">The sampler state to apply.</param>
        /// <param name="axis">The axis wherewith to map the texture against the geometry.</param>
        /// <param name="offset">The offset applied to the texture.</param>
        /// <param name="scale">The scale applied to the texture.</param>
        /// <returns></returns>
        [Metadata("flt.library.graphics.direct3d11.layers.drawgradientaxis", "DrawGradientAxis", "Direct3D11", SubCategory = "RenderLayers", Author = "daldetro", Help = "")]
        [Operator(false)]
        public LayerRenderer.RenderLayerItem SolidColor(
            RenderState renderState, 
            Spread<Geometry> geometry,
            Spread<Matrix> transform,
            Spread<Texture1dReadView> textureView,
            SamplerState samplerState,
            Spread<SeldaVik.Core.Maths.Axis> axis,
            [SeldaVik.Core.Attributes.Default(0f)] Spread<float> offset,
            [SeldaVik.Core.Attributes.Default(1f)] Spread<float> scale
            )
        {
            // No GPU work happens here; because the returned command calls Draw on this instance,
            // it draws whatever the most recent call stored.
            this.renderState = renderState;
            this.geometry = geometry;
            this.samplerState = samplerState;

            this.textureReadView = textureView;
            this.transform = transform;

            this.scale = scale;
            this.offset = offset;
            this.axis = axis;

            return LayerRenderer.RenderLayerItem.Command("Draw Gradient Axis", Draw);
        }

        void Draw(LayerRenderer.RenderLayerContext layerContext)
        {
            // Loops over the longest of these spreads, e.g. 3 geometries with 1 scale give 3
            // iterations; reading the shorter spreads at index i is left to Spread's indexer.
            int count = SpreadUtilities.SpreadMax(geometry, scale, offset, textureReadView, transform);

            var ctx = layerContext.GraphicsContext;

            // Buffer and sampler bindings are the same for every slice, so they are attached once
            // before the loop; only the buffer contents change.
            ctx.ResourceBindings.AttachConstantBuffer(dataBuffer, 0, ResourceBindingStageFlags.Pixel);

            // A null sampler falls back to the device's LinearMirror preset.
            if (samplerState != null)
                ctx.ResourceBindings.AttachSampler(samplerState, 0, ResourceBindingStageFlags.Pixel);
            else
                ctx.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearMirror), 0, ResourceBindingStageFlags.Pixel);

            for (int i = 0; i < count; i++)
            {
                // A null geometry or a failed attach skips the slice entirely, with no state push
                // and no draw.
                if (geometry[i] != null && ctx.TryAttachGeometry(geometry[i], bindingContext))
                {

                    // Pushed per slice and popped after that slice's draw, so the state stack is
                    // balanced at the end of each iteration.
                    if (renderState != null)
                        ctx.PushState(renderState);

                    // The pipeline differs per axis value, so it is set for every slice.
                    ctx.SetPipelineState(shaders.GetPipeline(axis[i]));

                    layerContext.SetWorldMatrix(ctx, ref transform.GetSliceRef(i));

                    // X carries scale and Y offset; e.g. scale 2 and offset 0.5 write (2, 0.5).
                    Vector2 vec = new Vector2( scale[i], offset[i] );
                    ctx.WriteConstantBuffer(dataBuffer, ref vec);

                    ctx.ResourceBindings.AttachTextureReadView( textureReadView[i], 0, ResourceBindingStageFlags.Pixel);

                    // Drawn only after pipeline, world matrix, constants and texture are all
                    // bound.
                    geometry[i].Draw(ctx);

                    if (renderState != null)
                        ctx.PopState();
                }
            }
        }

        /// <summary>
        /// Releases the shader collection and disposes the constant buffer; the render state and
        /// sampler passed to SolidColor are not disposed here.
        /// </summary>
        public void Dispose()
        {       
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
            Utilities.SafeDispose(ref dataBuffer);
        }
    }

}
