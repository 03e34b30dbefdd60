/*
 * Copies the counter of a structured buffer into a 4-byte raw buffer on the GPU and hands out one
 * read view of it. The buffer and the view are created once, in the constructor. Each Apply only
 * enqueues a render command, so the value is written when the command encoder runs that command,
 * not when Apply returns.
 */
using System;
using System.Runtime.InteropServices;
using SharpDX;
using SharpDX.Direct3D11;
using SeldaVik.Core;
using SeldaVik.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Core.Attributes;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Library.Graphics.Direct3D11
{
	[ServiceImporter]
	[ComVisible(false)]
	public class CopyBuffers : IDisposable
	{
		Direct3D11GraphicsDevice graphicsDevice;
		WriteableRawBuffer rawBuffer;
		RawBufferReadView readView;
		
		public CopyBuffers(Direct3D11GraphicsDevice graphicsDevice)
		{
			if(graphicsDevice == null) throw new ArgumentNullException("graphicsDevice");
			this.graphicsDevice = graphicsDevice;
			
			// Four bytes hold a single 32-bit structure count, which Apply writes at offset 0.
			this.rawBuffer = graphicsDevice.ResourceFactory.CreateWriteableRawBuffer(4, 
			                 new RawBufferBinding(RawBufferReadFlags.ShaderView, RawBufferWriteMode.Readonly));
			this.readView = this.rawBuffer.AcquireReadView();
		}
		
		[Operator(false)]
		[Metadata("flt.library.graphics.direct3d11.buffers.copystructurecount", "CopyStructureCount", "Direct3D11", SubCategory = "", Author = "daldetro", Help = "")]
		public RawBufferReadView Apply(
			StructuredBufferCounterSource counterSource)
		{
			// With a null source nothing is enqueued, and the same view is returned unchanged.
			if (counterSource != null && this.readView != null)
				graphicsDevice.CommandEncoder.EnqueueRenderCommandDelegate("Copy structure Count", (Direct3D11GraphicsContext ctx) => 
				                                                                  {counterSource.CopyTo(ctx, this.rawBuffer, 0);});
            
            return readView;
		}

		public void Dispose()
		{
			Utilities.SafeDispose(ref rawBuffer);
			Utilities.SafeDispose(ref readView);
		}
	}
}
