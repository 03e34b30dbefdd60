/*
 * Copies the input image into the output and then draws the transparent render layers on top of it
 * in the alpha phase. The output is pushed with the read-only depth view attached, so transparent
 * geometry is depth-tested against the scene, and the Transparent3d state preset is pushed for the
 * duration of the draws.
 */
using System;
using System.Runtime.InteropServices;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SharpDX;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    [ComVisible(false)]
    public class DrawTransparentObjectsUnit : IScenePostProcessorUnit
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private ScenePostProcessorUnitDescriptor descriptor;

        public ScenePostProcessorUnitDescriptor Descriptor
        {
            get { return this.descriptor; }
        }

        /// <summary>
        /// Both public fields have to be set by the caller before Apply; the constructor leaves
        /// them unset.
        /// </summary>
        public Spread<RenderLayerItem> TransparentLayers;
        public RenderLayerContext RenderLayerContext;
        public string Name
        {
            get { return "Draw Transparent"; }
        }

        public DrawTransparentObjectsUnit(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException("graphicsDevice");
            }
            this.graphicsDevice = graphicsDevice;
            this.descriptor = new ScenePostProcessorUnitDescriptor();
            this.descriptor.Kind = ScenePostProcessorKind.DrawTransparentObjects;
        }

        public void Apply(IScenePostProcessorContext processorContext, Texture2dReadView input, FrameBufferView outputFrameBuffer)
        {
            var context = this.graphicsDevice.GraphicsContext;

            this.graphicsDevice.CommandEncoder.PushGroupNameOnly("Transparent");

            // The copy comes first, so transparent objects are drawn over the scene image and not
            // over whatever the output held before.
            context.Copy(input, outputFrameBuffer);

            context.PushFrameBuffer(outputFrameBuffer.WithDepthBuffer(processorContext.ReadOnlyDepthTextureView));
            context.PushState(this.graphicsDevice.RenderStates.Combined.GetState(RenderStatePreset.Transparent3d));

            // Setting the phase on the layer context makes each layer render its alpha pass.
            this.RenderLayerContext.RenderPhase = RenderPhaseType.Alpha;
            this.TransparentLayers.RenderAll(this.graphicsDevice.CommandEncoder, this.RenderLayerContext);

            context.PopFrameBuffer();
            context.PopState();

            this.graphicsDevice.CommandEncoder.PopGroup();
        }
    }
}
