using System;
using SharpDX;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    public partial class BokehUnit
    {
        /// <summary>
        /// Sprites are drawn additively. The argument buffer starts as one instance of zero
        /// vertices; each Apply copies the appended sprite count into its first slot.
        /// </summary>
        public BokehUnit(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException("graphicsDevice");
            }
            this.graphicsDevice = graphicsDevice;
            this.constantBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<BokehUnit.cbuffer>();
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection(() => new BokehShaders(this.graphicsDevice), SchaderCollectionStorage.Default);
            this.renderState = this.graphicsDevice.RenderStates.Combined.GetState(RenderStatePreset.AddAll);

            using (var arguments = DataStream.Create(new int[] { 0, 1, 0, 0 }, true, false))
            {
                this.argumentBuffer = this.graphicsDevice.ResourceFactory.CreateWriteableRawBuffer(4 * sizeof(int),
                    new RawBufferBinding(RawBufferReadFlags.IndirectArgument, RawBufferWriteMode.Readonly), arguments);
            }

            this.descriptor = new ScenePostProcessorUnitDescriptor();
            this.descriptor.Kind = ScenePostProcessorKind.Bokeh;
            this.EffectProperties = new BokehUnit.Properties();
        }
    }
}
