/*
 * Copies GPU buffer contents back to the CPU as a Spread of a value type. Each call goes through a
 * temporary staging buffer created from the view's parent buffer. The copy and the read both run
 * on the device's graphics context, in that order.
 */
using System;
using System.Runtime.InteropServices;
using SharpDX;
using SharpDX.Direct3D11;
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SeldaVik.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Core.Attributes;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Library.Graphics.Direct3D11
{
	[ServiceImporter]
	[ComVisible(false)]
	public class ReadbackBufferGeneric : IDisposable
	{
		Direct3D11GraphicsDevice graphicsDevice;
		StagingBuffer stagingBuffer;
		
		public ReadbackBufferGeneric(Direct3D11GraphicsDevice graphicsDevice)
		{
			if (graphicsDevice == null) throw new ArgumentNullException("graphicsDevice");
			this.graphicsDevice = graphicsDevice;
		}
		
		[Operator(false)]
		[Metadata("flt.library.graphics.direct3d11.buffers.readbackstructuredbuffer", "Readback", "Direct3D11.StructuredBuffer", SubCategory = "", Author = "daldetro", Help = "")]
		[FlowControl("Apply", true)]
		public Spread<T> Read<T>(
			StructuredBufferReadView readView)
			where T:struct
		{
			// A null view gives an empty Spread.
			if (readView != null) {
				// The staging buffer lives only for this call; the using block disposes it after
				// the data is read.
				using (var staging = StagingBuffer.FromBuffer(readView.ParentBuffer)) {
					graphicsDevice.GraphicsContext.Copy(readView, staging);
					
					var data = new T[readView.ElementCount];
					staging.ReadData<T>((DeviceContext)graphicsDevice.GraphicsContext, data);
					return new Spread<T>(data, data.Length);
				}
			}
			
			return new Spread<T>();
		}
		
		[Operator(false)]
		[Metadata("flt.library.graphics.direct3d11.buffers.readbackrawbuffer", "Readback", "Direct3D11.RawBuffer", SubCategory = "", Author = "daldetro", Help = "")]
		[FlowControl("Apply", true)]
		public Spread<T> Read<T>(
			RawBufferReadView readView)
			where T:struct
		{
			if (readView != null) {
				using (var staging = StagingBuffer.FromBuffer(readView.ParentBuffer)) {
					graphicsDevice.GraphicsContext.Copy(readView, staging);
					
					// The element count is the raw buffer's size divided by the size of T, using
					// integer division: 16 bytes read as int gives 4 elements, and 10 bytes gives
					// 2.
					var data = new T[readView.ParentBuffer.Description.SizeInBytes / SharpDX.Utilities.SizeOf<T>()];
					staging.ReadData<T>((DeviceContext)graphicsDevice.GraphicsContext, data);
					return new Spread<T>(data, data.Length);
				}
			}
			
			return new Spread<T>();
		}

		public void Dispose()
		{
			Utilities.SafeDispose(ref stagingBuffer);
		}
	}
}
