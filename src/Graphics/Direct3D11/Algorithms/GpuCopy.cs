/*
 * Pairs the copy shader collection with a default constant buffer that carries an element count
 * and source and destination locations. Copy1 binds a raw read view to read slot 0, a raw write
 * view to compute write slot 0 and the constant buffer to slot 0. It then detaches the two views
 * again.
 */
using System.Runtime.InteropServices;


namespace SeldaVik.Graphics.Direct3D11.Algorithms
{
	[ComVisible(false)]
	public class GpuCopy
	{
		private struct cbuffer
		{
			public uint ElementCount;
			
			public uint SourceLocation;
			
			public uint DestinationLocation;
		}



		private Direct3D11GraphicsDevice graphicsDevice;

		private CopyShaders shaders;

		private DefaultConstantBuffer cbdata;



		public GpuCopy(Direct3D11GraphicsDevice graphicsDevice, CopyShaders shaders)
		{
			this.graphicsDevice = graphicsDevice;
			this.shaders = shaders;
			this.cbdata = graphicsDevice.ResourceFactory.CreateDefaultConstantBuffer<cbuffer>();
		}



		public void Copy1(Direct3D11GraphicsContext graphicsContext, RawBufferReadView source,
			RawBufferWriteView destination)
		{
			graphicsContext.ResourceBindings.AttachBufferReadView(source, 0, ResourceBindingStageFlags.Compute);
			graphicsContext.ResourceBindings.AttachBufferWriteViewCompute(destination, 0);
			graphicsContext.ResourceBindings.AttachConstantBuffer(this.cbdata, 0, ResourceBindingStageFlags.Compute);
			// The constant buffer stays bound after return; only the two views are detached.
			graphicsContext.ResourceBindings.DetachResourceReadView(0, ResourceBindingStageFlags.Compute);
			graphicsContext.ResourceBindings.DetachWriteViewCompute(0);
		}
	}
}
