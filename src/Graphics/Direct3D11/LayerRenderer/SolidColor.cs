/*
 * Sets up a solid-color draw. It gets a shader collection from the device's factory, along with
 * the pipeline state and geometry binding context that collection provides. It also creates a
 * dynamic constant buffer holding one Color4. Dispose returns the collection to the factory and
 * frees the buffer and the binding table.
 */
using System;
using SharpDX;
 
namespace SeldaVik.Graphics.Direct3D11.LayerRenderer
{
    public partial class SolidColor : IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private GeometryBindingContext bindingContext;
        private PipelineState pipeline;
        private DynamicConstantBuffer colorBuffer;
        private ResourceBindingTable bindingTable;
        private SolidColorShaders shaders;
 
        public SolidColor(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException("graphicsDevice");
            }
 
            this.graphicsDevice = graphicsDevice;
 
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<SolidColorShaders>();
            this.pipeline = this.shaders.GetPipelineState(out this.bindingContext);
 
            this.colorBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Color4>();
            // The table is built once around the buffer's native pointer, so later writes to
            // colorBuffer reach pixel constant slot 0 without rebuilding the table.
            this.bindingTable = new ResourceBindingTableBuilder().AddStaticConstantBufferEntry(this.colorBuffer.NativePointer, 0, ResourceBindingStageFlags.Pixel).Build();
        }
 
        public void Dispose()
        {
            this.graphicsDevice.ShaderCollectionFactory.Release(this.shaders);
            SeldaVik.Core.Utilities.SafeDispose(ref this.colorBuffer);
            SeldaVik.Core.Utilities.SafeDispose(ref this.bindingTable);
        }
    }
}
