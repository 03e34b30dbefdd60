/*
 * Holds one GpuArray of a value type T as a node's output and releases it through Dispose.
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
	public class GpuBufferGeneric<T> : IDisposable where T:struct
	{
		Direct3D11GraphicsDevice graphicsDevice;
		GpuArray<T> array;
		
		public GpuBufferGeneric(Direct3D11GraphicsDevice graphicsDevice)
		{
			if (graphicsDevice == null) throw new ArgumentNullException("graphicsDevice");
			this.graphicsDevice = graphicsDevice;
		}
		
		[Operator(false)]
		[Metadata("flt.library.graphics.direct3d11.buffers.gpubuffer", "GpuBuffer", "Direct3D11", SubCategory = "", Author = "daldetro", Help = "")]
		[FlowControl("Apply", true)]
		public GpuArray<T> Create(
			Spread<T> data)
		{
			// Each call first releases the array held from the previous call, then returns the
			// field.
			Dispose();
			
			return this.array;
		}

		public void Dispose()
		{
			Utilities.SafeDispose(ref array);
		}
	}
}
