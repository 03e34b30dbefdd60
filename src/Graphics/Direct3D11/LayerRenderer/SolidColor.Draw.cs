using System;
using SharpDX;

namespace SeldaVik.Graphics.Direct3D11.LayerRenderer
{
    public partial class SolidColor
    {
        /// <summary>
        /// Draws the geometry with the transform in one colour; the colour alpha is scaled by the
        /// layer opacity. A null geometry draws nothing.
        /// </summary>
        public void Draw(RenderLayerContext layerContext, RenderState renderState, Geometry geometry, Matrix transform, Color4 color)
        {
            if (geometry == null)
                return;

            var context = layerContext.GraphicsContext;
            if (context.TryAttachGeometry(geometry, this.bindingContext))
            {
                if (renderState != null)
                    context.PushState(renderState);

                context.SetPipelineState(this.pipeline);
                layerContext.SetWorldMatrix(context, ref transform);

                color.Alpha *= layerContext.Opacity;
                context.WriteConstantBuffer<Color4>(this.colorBuffer, ref color);
                context.ResourceBindings.AttachTable(ref this.bindingTable);

                geometry.Draw(context);

                if (renderState != null)
                    context.PopState();
                context.ResourceBindings.DetachTable(ref this.bindingTable);
            }
        }
    }
}
