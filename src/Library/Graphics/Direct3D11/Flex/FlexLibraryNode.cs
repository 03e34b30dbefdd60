/*
 * Creates one FlexLibrary on the node's Direct3D11 device and graphics context when the node is
 * constructed. Sefl hands out that same instance, so the Flex integrator and the other Flex nodes
 * can share it.
 */
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Flex;
using SeldaVik.Graphics.Direct3D11.Flex.Interop;
using SeldaVik.Graphics.Direct3D11.Particles;
using SeldaVik.Runtime.Attributes;
using SharpDX.Direct3D11;
using FlexLibrary = SeldaVik.Graphics.Direct3D11.Flex.FlexLibrary;

namespace SeldaVik.Library.Graphics.Direct3D11.Flex
{
	[ServiceImporter]
	[System.Runtime.InteropServices.ComVisible(false)]
	public class FlexLibraryNode
	{
		private Direct3D11GraphicsDevice graphicsDevice;

		private FlexLibrary flexLibrary;

		public FlexLibraryNode(Direct3D11GraphicsDevice graphicsDevice)
		{
			this.graphicsDevice = graphicsDevice;
			flexLibrary = new FlexLibrary((SharpDX.Direct3D11.Device)graphicsDevice, (SharpDX.Direct3D11.DeviceContext)graphicsDevice.GraphicsContext);
		}


		[Metadata("flt.library.graphics.direct3d11.particles.flex.library", "FlexLibrary", "Flex", SubCategory = "Direct3D11", Author = "daldetro", Help = "")]
		[Operator(false)]
		public FlexLibrary Sefl()
		{
			// No library is created per call. Every caller gets the instance that was built in the
			// constructor.
			return flexLibrary;

		}
	}
}
