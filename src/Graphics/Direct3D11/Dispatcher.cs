/*
 * Stores either a fixed thread-group count or an indirect-arguments buffer with an offset, chosen
 * by the constructor, and issues one compute dispatch with it on a graphics context.
 */
using SharpDX;
using SharpDX.Direct3D11;
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11
{
	[ComVisible(false)] public sealed class Dispatcher
	{
		private Int3 groupCount;
		private bool isIndirect;
		private SharpDX.Direct3D11.Buffer indirectBuffer;
		private int indirectBufferLocation;

		public Dispatcher(Int3 groupCount)
		{
			this.groupCount = groupCount;
			isIndirect = false;
		}

		public Dispatcher(SharpDX.Direct3D11.Buffer indirectBuffer, int indirectBufferLocation)
		{
			this.indirectBuffer = indirectBuffer;
			this.indirectBufferLocation = indirectBufferLocation;
			isIndirect = true;
		}

		public void Dispatch(Direct3D11GraphicsContext graphicsContext)
		{
			// With the indirect form, the group counts are read on the GPU from the buffer at the
			// given byte offset, not from groupCount.
			var directContext = (SharpDX.Direct3D11.DeviceContext)graphicsContext;

			if (isIndirect)
				directContext.DispatchIndirect(indirectBuffer, indirectBufferLocation);
			else
				directContext.Dispatch(groupCount.X, groupCount.Y, groupCount.Z);
		}
	}
}
