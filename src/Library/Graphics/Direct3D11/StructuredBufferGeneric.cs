/*
 * Turns a spread of structs into a structured buffer read view, in one of three storage modes.
 * Create uses the mode and the element count to decide whether the existing buffers can be reused,
 * and calls Dispose to drop them when they cannot. It then either builds a new buffer or writes
 * the data into the kept one.
 */
using System;
using System.Runtime.InteropServices;
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using Buffer = SharpDX.Direct3D11.Buffer;
using Device = SharpDX.Direct3D11.Device;
using MapFlags = SharpDX.Direct3D11.MapFlags;
using SeldaVik.Runtime.Attributes;
using FRE = SeldaVik.Runtime.Attributes;

using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Core.Attributes;

namespace SeldaVik.Library.Graphics.Direct3D11
{
	[ComVisible(false)]
	[ServiceImporter]
	public class StructuredBufferGeneric : IDisposable
	{
		/// <summary>
		/// Immutable builds a new buffer on every call; Default and Dynamic keep one buffer and
		/// overwrite its contents.
		/// </summary>
		public enum BufferMode : int
		{
			Immutable,
			Default,
			Dynamic
		}

		private readonly Direct3D11GraphicsDevice graphicsDevice;
		
		private BufferMode bufferMode;
		private StructuredBufferReadView readView;

		private DynamicStructuredBuffer dynamicBuffer;
		private DefaultStructuredBuffer defaultBuffer;

		public StructuredBufferGeneric(Direct3D11GraphicsDevice graphicsDevice)
		{
			if (graphicsDevice == null)
			{
				throw new ArgumentNullException("graphicsDevice");
			}

			this.graphicsDevice = graphicsDevice;
		}

		[Metadata("flt.library.graphics.direct3d11.buffers.structuredbuffer", "StructuredBuffer", "Direct3D11", SubCategory = "", Author = "daldetro", Help = "")]
		[Operator(false)]
		[FlowControl("Apply", true)]
		public StructuredBufferReadView Create<T>(Spread<T> data, BufferMode bufferMode = BufferMode.Immutable) where T : struct
		{
			// Any mode change drops all buffers, so going from Default to Dynamic disposes the
			// default buffer first. The null checks further down rely on Dispose clearing these
			// fields.
			if (bufferMode != this.bufferMode)
			{
				Dispose();
			}
			this.bufferMode = bufferMode;
			
			if (this.bufferMode == BufferMode.Immutable)
			{
				Dispose();
			}


			// An element count change forces new buffers, for example 10 slices on the last call
			// and 12 now.
			if (readView != null && data.SliceCount != readView.ElementCount)
			{
				Dispose();
			}
			// With zero slices nothing is created or written, and readView is returned as the
			// steps above left it.
			if (data.SliceCount > 0)
			{

				if (this.bufferMode == BufferMode.Immutable)
				{
					using (var immutableBuffer = graphicsDevice.ResourceFactory.CreateImmutableStructuredBuffer<T>(data.Buffer, data.SliceCount))
					{
						readView = immutableBuffer.AcquireReadView();
					}
				}
				else if (this.bufferMode == BufferMode.Default)
				{
					if (defaultBuffer == null)
					{
						defaultBuffer = graphicsDevice.ResourceFactory.CreateDefaultStructuredBuffer<T>(data.SliceCount);

						readView = defaultBuffer.AcquireReadView();
					}
					// Writes go straight through the device's graphics context, not through the
					// command encoder.
					graphicsDevice.GraphicsContext.WriteStructuredBuffer(defaultBuffer, data.Buffer);
				}
				else if (this.bufferMode == BufferMode.Dynamic)
				{
					if (dynamicBuffer == null)
					{
						dynamicBuffer = graphicsDevice.ResourceFactory.CreateDynamicStructuredBuffer<T>(data.SliceCount);

						readView = dynamicBuffer.AcquireReadView();
					}
					graphicsDevice.GraphicsContext.WriteStructuredBuffer(dynamicBuffer, data.Buffer, data.SliceCount);
				}
			}

			return readView;
		}

		public void Dispose()
		{
			Core.Utilities.SafeDispose(ref readView);
			Core.Utilities.SafeDispose(ref dynamicBuffer);
			Core.Utilities.SafeDispose(ref defaultBuffer);
		}
	}
}
