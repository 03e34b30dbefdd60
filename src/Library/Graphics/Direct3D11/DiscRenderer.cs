/*
 * Renders discs that appender delegates build on the CPU. Each This call resizes the GPU buffer
 * when the element limit changes, clears the disc list, runs every appender into one DiscAppender
 * and returns a render command. That command, Apply, uploads the collected discs to a dynamic
 * structured buffer, binds it with an optional colour buffer and draws one tessellated point per
 * disc. This and Apply share the disc list and the GPU buffer, so This must run first for the
 * current discs to be drawn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Attributes;
using SeldaVik.Graphics.Direct3D11;
using SharpDX;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Core;
using System.Runtime.InteropServices;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ComVisible(false)]
    [ServiceImporter]
    public class DiscRenderer : IDisposable
    {
        Direct3D11GraphicsDevice graphicsDevice;
        DiscShaders shaders;

        bool enabled, enableClipping;
        StructuredBufferReadView colorBufferView;

        DynamicStructuredBuffer dataBuffer;
        StructuredBufferReadView dataBufferView;
        IReadOnlyList<Spread<DiscAppenderDelegate>> appenders;

        /// <summary>
        /// The initial capacity matches the default maxElements, but the GPU buffer is created only
        /// on the first This call.
        /// </summary>
        DiscAppender discAppender = new DiscAppender(0x10000);

        public DiscRenderer(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException("graphicsDevice");
            }

            this.graphicsDevice = graphicsDevice;
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<DiscShaders>(Core.Graphics.SchaderCollectionStorage.Default);
        }

        [Operator(false)]
        [Metadata("flt.library.graphics.direct3d11.layers.discrenderer", "DiscRenderer", "Direct3D11", SubCategory="RenderLayers", Author = "daldetro", Help = "")]
        public RenderLayerItem This([Default(true)]bool enabled,
            [Default(false)]bool enableClipping,
            [Default(0x10000)]int maxElements,
            StructuredBufferReadView colorBufferView,
            [DataCollector]IReadOnlyList<Spread<DiscAppenderDelegate>> discAppenders)
        {
            this.enabled = enabled;
            this.enableClipping = enableClipping;

            // A changed limit disposes the GPU buffer and its view, and the block below rebuilds
            // both along with the appender. For example, going from 65536 to 1024 gives a new
            // 1024-element appender and buffer.
            if (this.discAppender != null && this.discAppender.discs.Capacity != maxElements)
            {
                Utilities.SafeDispose(ref this.dataBuffer);
                Utilities.SafeDispose(ref this.dataBufferView);
            }

            // This is also true on the first call, because dataBuffer starts null.
            if (this.dataBuffer == null)
            {
                this.discAppender = new DiscAppender(maxElements);
                this.dataBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicStructuredBuffer<DiscDescriptor>(maxElements);
                this.dataBufferView = this.dataBuffer.AcquireReadView();
            }

            this.appenders = discAppenders;

            this.colorBufferView = colorBufferView;

            // With null appenders the list is not cleared, so the discs collected earlier are
            // drawn again, unless the limit has just changed.
            if (discAppenders != null)
            {
                this.discAppender.discs.Clear();
                for (int i = 0; i < discAppenders.Count; i++)
                {
                    for (int j = 0; j < discAppenders[i].SliceCount; j++)
                    {
                        // Each delegate appends discs into the shared list, possibly nested
                        // through group appenders.
                        discAppenders[i][j]( this.discAppender );
                    }
                }
            }

            return RenderLayerItem.Command("Disc Renderer", Apply);
        }

        private void Apply(RenderLayerContext layerContext)
        {
            if (this.enabled)
            {
                var context = layerContext.GraphicsContext;
                // The appender has already added positions into each descriptor, so the world
                // transform is identity.
                var worldMatrix = Matrix.Identity;
                layerContext.SetWorldMatrix(context, ref worldMatrix);
                // No vertex input is bound; each point becomes a one-control-point patch.
                context.AttachNullLayout(SharpDX.Direct3D.PrimitiveTopology.PatchListWith1ControlPoints);

                var options = new DiscShaders.ShaderSelectionOptions()
                {
                    EnableClipping = enableClipping
                };

                // Uploads only the used part of the list's backing array; with 300 discs, 300
                // descriptors are written.
                context.WriteStructuredBuffer(dataBuffer, discAppender.discs.InternalArray, discAppender.discs.Count);
                context.SetPipelineState(shaders.GetPipeline(ref options));
                // The disc data is visible to all four stages, while the colour buffer goes only
                // to the domain stage.
                context.ResourceBindings.AttachBufferReadView(dataBufferView, 0, ResourceBindingStageFlags.Vertex | ResourceBindingStageFlags.Hull | ResourceBindingStageFlags.Domain | ResourceBindingStageFlags.Geometry);
                context.ResourceBindings.AttachBufferReadView(colorBufferView, 1, ResourceBindingStageFlags.Domain);
                context.DrawPoints(discAppender.discs.Count, 0);
                // Only the colour slot is unbound; slot 0 stays bound.
                context.ResourceBindings.DetachResourceReadView(1, ResourceBindingStageFlags.Domain);
            }
        }

        /// <summary>
        /// Frees the GPU buffer and its view, then hands the shaders back to the factory.
        /// </summary>
        public void Dispose()
        {
            Utilities.SafeDispose(ref this.dataBuffer);
            Utilities.SafeDispose(ref this.dataBufferView);

            graphicsDevice.ShaderCollectionFactory.Release(shaders);
        }
    }
}
