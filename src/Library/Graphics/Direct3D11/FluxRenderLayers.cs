/*
 * Defines two render-layer nodes that draw textured geometry from spreads. In each node, the
 * public method stores its inputs and returns a deferred command, and Draw reads those inputs when
 * the layer renders. Draw binds a texture-transform buffer, a colour buffer and a sampler; when no
 * sampler is given, it uses the LinearMirror preset. Then, for each item, it writes the world
 * matrix, the colour with its alpha scaled by the layer opacity, and the transposed texture
 * transform, binds the texture and draws. TexturedSliceRouteLayer also writes a slice index to a
 * geometry-stage buffer, taken either from a per-item index or from every slice of the target
 * array.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using SharpDX.Direct3D11;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    /// <summary>
    /// Renders a slice of a slice array.
    /// </summary>
    [ServiceImporter]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class TexturedSliceRouteLayer : IDisposable
    {
        Direct3D11GraphicsDevice graphicsDevice;
        GeometryBindingContext bindingContext;
        PipelineState pipeline;

        /// <summary>
        /// ttBuffer holds one Matrix for the vertex stage, colorBuffer holds one Color4 for the
        /// pixel stage, and sliceBuffer holds one int for the geometry stage.
        /// </summary>
        DynamicConstantBuffer ttBuffer;
        DynamicConstantBuffer colorBuffer;
        DynamicConstantBuffer sliceBuffer;

        TexturedShaders shaders;
        RenderState renderState;
        SamplerState samplerState;

        /// <summary>
        /// When this is true, the indices spread is not read and each item is drawn once for every
        /// slice of the target array.
        /// </summary>
        bool drawToAllSlices;
        Spread<Geometry> geometry;
        Spread<Matrix> transform;
        Spread<Matrix> textureTransform;
        Spread<int> indices;
        Spread<Texture2dReadView> textureReadView;
        Spread<Color4> color;
      
        public TexturedSliceRouteLayer(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException("graphicsDevice");
            }
            this.graphicsDevice = graphicsDevice;

            shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<TexturedShaders>(SchaderCollectionStorage.Default);

            // This pipeline routes output to the slice named in sliceBuffer. The binding context
            // it returns is the one passed to TryAttachGeometry for every item.
            pipeline = shaders.GetPipeline_Route_SliceIndex(out bindingContext);
            colorBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Color4>();
            ttBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Matrix>();
            sliceBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<int>();
        }

        /// <summary>
        /// Draws a textured geometry
        /// </summary>
        [Metadata("flt.library.graphics.direct3d11.layers.drawtexturedsliceroute", "DrawTexturedSliceRoute", "Direct3D11", SubCategory = "RenderLayers", Author = "jdoe", Help = "")]
        [Operator(false)]
        public RenderLayerItem SolidColor(
            RenderState renderState, 
            bool drawToAllSlices,
            SeldaVik.Core.Collections.Spread<Geometry> geometry,
            Spread<Matrix> transform,
            Spread<Matrix> textureTransform,
            Spread<int> indices,
            Spread<Texture2dReadView> textureView,
            SamplerState samplerState,
            [Default(1.0f)] Spread<Color4> color)
        {
            this.renderState = renderState;
            this.drawToAllSlices = drawToAllSlices;

            this.geometry = geometry;
            this.color = color;
            this.samplerState = samplerState;
            this.textureReadView = textureView;
            this.transform = transform;
            this.textureTransform = textureTransform;
            this.indices = indices;

            // The returned command runs Draw later, using the fields stored above.
            return RenderLayerItem.Command("Draw Textured Slice Route", this.Draw);
        }

        private void Draw(RenderLayerContext layerContext)
        {
            // The count covers geometry, colour, texture views, transforms and indices.
            // textureTransform is read at each index but does not affect the count.
            int count = SpreadUtilities.SpreadMax(geometry, color, textureReadView, transform, indices);
            var context = layerContext.GraphicsContext;

            // All three buffers use slot 0, but each one is bound to a different shader stage, so
            // they do not overlap.
            context.ResourceBindings.AttachConstantBuffer(ttBuffer, 0, ResourceBindingStageFlags.Vertex);
            context.ResourceBindings.AttachConstantBuffer(sliceBuffer, 0, ResourceBindingStageFlags.Geometry);
            context.ResourceBindings.AttachConstantBuffer(colorBuffer, 0, ResourceBindingStageFlags.Pixel);

            if (samplerState != null)
            {
                context.ResourceBindings.AttachSampler(samplerState, 0, ResourceBindingStageFlags.Pixel);
            }
            else
            {
                // This fallback sampler is used only when no sampler was supplied.
                context.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearMirror), 0, ResourceBindingStageFlags.Pixel);
            }


            // The push happens once for the whole loop and is matched by the pop at the end of
            // Draw.
            if (renderState != null) { context.PushState(renderState); }

            for (int i = 0; i < count; i++)
            {
                // Null geometry entries and entries that cannot be attached are skipped without
                // drawing.
                if (geometry[i] != null && context.TryAttachGeometry(geometry[i], this.bindingContext))
                {
                    context.SetPipelineState(this.pipeline);

                    layerContext.SetWorldMatrix(context, ref transform.GetSliceRef(i));

                    // The colour is copied to a local, so the opacity scaling does not change the
                    // spread itself. Example: alpha 0.8 with layer opacity 0.5 writes 0.4.
                    Color4 layerColor = color[i];
                    layerColor.Alpha *= layerContext.Opacity;
                    context.WriteConstantBuffer(this.colorBuffer, ref layerColor);

                    Matrix transformMatrix = textureTransform[i];
                    // The texture transform is adjusted by TextureTiling and then transposed
                    // before upload, which matches HLSL's default column-major constant layout for
                    // a row-major SharpDX Matrix.
                    TextureTiling.ApplyToMatrix(ref transformMatrix);
                    transformMatrix.Transpose();
                    context.WriteConstantBuffer(ttBuffer, ref transformMatrix);
                    context.ResourceBindings.AttachTextureReadView(textureReadView[i], 0, ResourceBindingStageFlags.Pixel);

                    if (drawToAllSlices)
                    {
                        // The slice count is read from the render view's Texture2DArray
                        // description. Example: ArraySize 6 draws this geometry six times, with
                        // slice values 0 through 5.
                        int sliceCount = layerContext.RenderView.View.Description.Texture2DArray.ArraySize;

                        for (int j = 0; j < sliceCount; j++)
                        {
                            // The slice index is written before each draw, so every pass goes to
                            // its own slice.
                            context.WriteConstantBuffer(sliceBuffer, j);
                            geometry[i].Draw(context);
                        }
                    }
                    else
                    {
                        // Here the item's own slice comes from the indices spread at position i.
                        int value = indices[i];
                        context.WriteConstantBuffer(sliceBuffer, value);
                        geometry[i].Draw(context);
                    }
                }
            }
            // Pixel read-view slot 0 is cleared after the loop, so the last item's texture does
            // not stay bound for later work.
            context.ResourceBindings.DetachResourceReadViews(0, 1, ResourceBindingStageFlags.Pixel);

            if (renderState != null) { context.PopState(); }
        }

        public void Dispose()
        {
            this.graphicsDevice.ShaderCollectionFactory.Release(this.shaders);
            Core.Utilities.SafeDispose(ref ttBuffer);
            Core.Utilities.SafeDispose(ref colorBuffer);
            Core.Utilities.SafeDispose(ref sliceBuffer);
        }
    }


    /// <summary>
    /// Draws each geometry in a spread with its own texture, texture transform, colour and world
    /// matrix. Unlike the slice-routing layer, it has no slice index and draws each item once.
    /// </summary>
    [ServiceImporter]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class TexturedSpreadLayer : IDisposable
    {
        Direct3D11GraphicsDevice graphicsDevice;
        GeometryBindingContext bindingContext;
        PipelineState pipeline;

        DynamicConstantBuffer ttBuffer;
        DynamicConstantBuffer colorBuffer;

        TexturedShaders shaders;
        RenderState renderState;
        SamplerState samplerState;

        Spread<Geometry> geometry;
        Spread<Matrix> transform;
        Spread<Matrix> textureTransform;
        Spread<Texture2dReadView> textureReadView;
        Spread<Color4> color;

        public TexturedSpreadLayer(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException("graphicsDevice");
            }
            this.graphicsDevice = graphicsDevice;
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<TexturedShaders>(SchaderCollectionStorage.Default);
            // This pipeline samples the texture with UVs transformed by the matrix in ttBuffer.
            this.pipeline = this.shaders.GetPipelineState_Sample_Transform_UV(out this.bindingContext);

            this.colorBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Color4>();
            this.ttBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Matrix>();
        }

        /// <summary>
        /// Draws a textured geometry
        /// </summary>
        [Metadata("flt.library.graphics.direct3d11.layers.drawtexturedspread", "DrawTexturedArray", "Direct3D11", SubCategory = "RenderLayers", Author = "jdoe", Help = "")]
        [Operator(false)]
        public RenderLayerItem SolidColor(RenderState renderState,
            Spread<Geometry> geometry,
            Spread<Matrix> transform,
            Spread<Matrix> textureTransform,
            Spread<Texture2dReadView> textureView,
            SamplerState samplerState,
            [Default(1.0f)] Spread<Color4> color)
        {
            this.renderState = renderState;
            this.geometry = geometry;
            this.color = color;
            this.samplerState = samplerState;
            this.textureReadView = textureView;
            this.transform = transform;
            this.textureTransform = textureTransform;

            return RenderLayerItem.Command("Draw Textured Array", this.Draw);
        }

        private void Draw(RenderLayerContext layerContext)
        {
            // The count covers geometry, colour, texture views and transforms; textureTransform is
            // read at each index without affecting the count.
            int count = SpreadUtilities.SpreadMax(geometry, color, textureReadView, transform);
            var context = layerContext.GraphicsContext;

            context.ResourceBindings.AttachConstantBuffer(this.ttBuffer, 0, ResourceBindingStageFlags.Vertex);
            context.ResourceBindings.AttachConstantBuffer(this.colorBuffer, 0, ResourceBindingStageFlags.Pixel);

            if (samplerState != null)
            {
                context.ResourceBindings.AttachSampler(samplerState, 0, ResourceBindingStageFlags.Pixel);
            }
            else
            {
                // The LinearMirror preset is used when no sampler is passed in.
                context.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearMirror), 0, ResourceBindingStageFlags.Pixel);
            }

            for (int i = 0; i < count; i++)
            {
                if (geometry[i] != null && context.TryAttachGeometry(geometry[i], this.bindingContext))
                {
                    // The render state is pushed and popped around each drawn item, so only items
                    // that attach successfully touch the state stack.
                    if (renderState != null) { context.PushState(renderState); }

                    context.SetPipelineState(this.pipeline);
                    layerContext.SetWorldMatrix(context, ref transform.GetSliceRef(i));

                    Color4 layerColor = color[i];
                    // As in the slice layer, the item's alpha is multiplied by the layer opacity.
                    // Example: 1.0 at opacity 0.25 gives 0.25.
                    layerColor.Alpha *= layerContext.Opacity;
                    context.WriteConstantBuffer(this.colorBuffer, ref layerColor);


                    Matrix transformMatrix = textureTransform[i];
                    TextureTiling.ApplyToMatrix(ref transformMatrix);
                    // The matrix is transposed after tiling and before upload, the same order used
                    // in the slice layer.
                    transformMatrix.Transpose();
                    context.WriteConstantBuffer(ttBuffer, ref transformMatrix);

                    context.ResourceBindings.AttachTextureReadView(textureReadView[i], 0, ResourceBindingStageFlags.Pixel);
                    geometry[i].Draw(context);

                    if (renderState != null) { context.PopState(); }
                }

            }
        }

        public void Dispose()
        {
            // Only the shader collection and the two buffers created in the constructor are
            // released here.
            this.graphicsDevice.ShaderCollectionFactory.Release(this.shaders);
            Core.Utilities.SafeDispose(ref ttBuffer);
            Core.Utilities.SafeDispose(ref colorBuffer);
        }
    }

}
