/*
 * Renders every geometry in a spread with an integer id per item, so the shader can write an
 * object identifier instead of a colour. ColorID only stores its inputs in fields and returns a
 * command; the work happens later, when the layer runs that command and Draw reads those fields.
 * For each item, Draw picks one of two pipelines depending on whether the geometry carries an
 * OBJECTID attribute. It then sets the world matrix and writes the id into a one-int constant
 * buffer. Dispose releases the shader collection and that buffer.
 */
using System;
using System.Linq;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using SharpDX.Direct3D11;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    /// <summary>
    /// Draws the object id.
    /// </summary>
    [ServiceImporter]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class DrawObjectId : IDisposable
    {
        Direct3D11GraphicsDevice graphicsDevice;
        GeometryBindingContext bindingContext;

        ObjectIDShaders shaders;
        PipelineState pipeline;
        PipelineState pipelineAttribute;

        /// <summary>
        /// Holds a single int. It is bound once per Draw at vertex slot 0, and its contents are
        /// rewritten before each item is drawn.
        /// </summary>
        DynamicConstantBuffer idBuffer;
        /// <summary>
        /// These four fields are set by ColorID and read by Draw, so a later ColorID call replaces
        /// what the next Draw uses.
        /// </summary>
        RenderState renderState;
        Core.Collections.Spread<Geometry> geometry;
        Core.Collections.Spread<Matrix> transform;
        int startIndex;

        public DrawObjectId(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException("graphicsDevice");
            }
            this.graphicsDevice = graphicsDevice;
            // The shader collection is obtained from the device factory and must be handed back
            // through Release in Dispose.
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<ObjectIDShaders>(SchaderCollectionStorage.Default);
            this.pipeline = this.shaders.Single(out this.bindingContext);
            // This pipeline is used for geometry that has an OBJECTID attribute; the one above is
            // used for geometry that lacks it.
            this.pipelineAttribute = this.shaders.AttributeObject(out this.bindingContext);
            this.idBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<int>();
        }

        /// <summary>
        /// Draw the object id.
        /// </summary>
        /// <param name="startIndex">Start index of ids</param>
        [Metadata("flt.library.graphics.direct3d11.layers.drawobjectid", "DrawObjectId", "Direct3D11", SubCategory = "RenderLayers", Author = "jdoe", Help = "")]
        [Operator(false)]
        public RenderLayerItem ColorID(
            RenderState renderState,
            Core.Collections.Spread<Geometry> geometry,
            Core.Collections.Spread<Matrix> transform, 
            Core.Collections.Spread<Color> color,
            int startIndex)
        {
            this.renderState = renderState;
            this.geometry = geometry;
            this.transform = transform;
            this.startIndex = startIndex;

            // No drawing happens here. The returned command calls Draw when the layer is rendered.
            return RenderLayerItem.Command("Draw Object Id", this.Draw);
        }

        private void Draw(RenderLayerContext layerContext)
        {
            // If either spread is null, nothing is drawn and no state is pushed.
            if (geometry != null && transform != null)
            {
                // The loop length comes from SpreadMax over both spreads, and geometry and
                // transform are both read at the same index i.
                int count = Core.Collections.SpreadUtilities.SpreadMax(geometry, transform);
                var context = layerContext.GraphicsContext;
                // The buffer is bound once before the loop; each iteration only rewrites its
                // contents.
                context.ResourceBindings.AttachConstantBuffer(this.idBuffer, 0, ResourceBindingStageFlags.Vertex);

                // The push happens only when a state was given, and the matching pop below uses
                // the same test, so the state stack stays balanced.
                if (renderState != null) { context.PushState(renderState); }

                for (int i = 0; i < count; i++)
                {
                    // Geometry that cannot be attached with this binding context is skipped, but
                    // its index is still used up, so ids stay tied to position.
                    if (context.TryAttachGeometry(geometry[i], this.bindingContext))
                    {
                        if (geometry[i].HasAttribute("OBJECTID"))
                        {
                            context.SetPipelineState(this.pipelineAttribute);
                        }
                        else
                        {
                            context.SetPipelineState(this.pipeline);
                        }

                        // The matrix is copied to a local because SetWorldMatrix takes it by ref.
                        Matrix worldmatrix = transform[i];
                        layerContext.SetWorldMatrix(context, ref worldmatrix);

                        // Example: with startIndex 100, the item at i = 2 gets id 102; a skipped
                        // item at i = 1 leaves 101 unused.
                        int idValue = i + startIndex;

                        // The id is written before the draw call so that the draw reads this
                        // item's id and not the previous one.
                        context.WriteConstantBuffer(this.idBuffer, ref idValue);
                        geometry[i].Draw(context);
                    }
                }

                if (renderState != null) { context.PopState(); }
            }


        }

        public void Dispose()
        {
            this.graphicsDevice.ShaderCollectionFactory.Release(this.shaders);
            this.idBuffer.Dispose();
        }
    }
}
