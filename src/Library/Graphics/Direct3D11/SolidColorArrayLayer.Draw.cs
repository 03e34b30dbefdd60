/*
 * Draws a layer of geometries, each in one solid colour: the pipeline and resource table are bound
 * once, then each item attaches its geometry, sets its world matrix, writes its colour to a
 * constant buffer and draws.
 */
using SharpDX;
using SeldaVik.Core.Collections;
using SeldaVik.Graphics.Direct3D11;
using LayerRenderer = SeldaVik.Graphics.Direct3D11.LayerRenderer;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    public partial class SolidColorArrayLayer
    {
        /// <summary>
        /// Draws each geometry with its transform and colour; the colour alpha is scaled by the
        /// layer opacity, and with disableZeroAlpha an item whose alpha is zero is skipped.
        /// </summary>
        private void Draw(LayerRenderer.RenderLayerContext layerContext)
        {
            // If any of the three spreads is missing, nothing is drawn.
            if (this.geometry == null || this.transforms == null || this.color == null)
                return;

            int count = SpreadUtilities.SpreadMax(this.geometry, this.transforms, this.color);
            var context = layerContext.GraphicsContext;

            // The optional render state is pushed here and popped at the end, so it covers every
            // item.
            if (this.renderState != null)
                context.PushState(this.renderState);

            context.SetPipelineState(this.pipeline);
            context.ResourceBindings.AttachTable(ref this.resourceTable);

            for (int i = 0; i < count; i++)
            {
                Color4 psData = this.color[i];
                // The zero-alpha test uses the colour before opacity is applied, so an item with
                // alpha 0.5 is still drawn at layer opacity 0.
                if (this.disableZeroAlpha && psData.Alpha == 0.0f)
                    continue;

                // Items whose geometry does not attach to the binding context are skipped.
                if (context.TryAttachGeometry(this.geometry[i], this.bindingContext))
                {
                    var worldTransform = this.transforms[i];
                    layerContext.SetWorldMatrix(context, ref worldTransform);

                    // psData is a copy, so the spread keeps its colour; alpha 0.8 at opacity 0.5
                    // writes 0.4.
                    psData.Alpha *= layerContext.Opacity;
                    context.WriteConstantBuffer<Color4>(this.colorBuffer, ref psData);

                    this.geometry[i].Draw(context);
                }
            }

            context.ResourceBindings.DetachTable(ref this.resourceTable);

            if (this.renderState != null)
                context.PopState();
        }
    }
}
