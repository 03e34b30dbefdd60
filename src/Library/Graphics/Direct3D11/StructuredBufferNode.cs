/*
 * Turns raw bytes into a GPU structured buffer: the base loader supplies the bytes of a binary
 * asset, and ConvertOutput builds an immutable buffer of T from them and keeps its read view.
 */
using System;
using System.Runtime.InteropServices;
using SeldaVik.Core.Library;
using SeldaVik.Core.Logging;
using SeldaVik.Graphics.Direct3D11;

namespace SeldaVik.Library.Graphics.Direct3D11
{
	/// <summary>
	/// Loads a binary asset and publishes its bytes as an immutable structured buffer of T; a
	/// trailing part shorter than one element is left out.
	/// </summary>
	[ComVisible(false)]
	public abstract class StructuredBufferNode<T> : AssetItemConvertLoader<byte[], StructuredBufferReadView>
		where T : struct
	{
		private readonly Direct3D11GraphicsDevice graphicsDevice;
		private StructuredBufferReadView readView;

		protected StructuredBufferNode(Direct3D11GraphicsDevice graphicsDevice,
			ContentLoader contentLoader, ISystemNotification systemNotification)
			: base(contentLoader, systemNotification)
		{
			this.graphicsDevice = graphicsDevice;
		}

		protected override Guid ContentTypeId
		{
			get
			{
				return DefaultContentTypes.Binary;
			}
		}

		protected override StructuredBufferReadView ConvertOutput(byte[] resource)
		{
			// The previous view is disposed before every conversion, so earlier outputs become
			// invalid even when this call returns null.
			if (readView != null)
			{
				readView.Dispose();
				readView = null;
			}

			int elementSize = SharpDX.Utilities.SizeOf<T>();
			// Integer division drops the remainder, so 10 bytes of a 4-byte T give 2 elements.
			int elementCount = resource.Length / elementSize;
			if (elementCount == 0)
			{
				return null;
			}

			// Pinning keeps the array at a fixed address while the buffer is created from it.
			var handle = GCHandle.Alloc(resource, GCHandleType.Pinned);
			try
			{
				using (var buffer = graphicsDevice.ResourceFactory.CreateImmutableStructuredBuffer(elementSize, elementCount, handle.AddrOfPinnedObject()))
				{
					// Only the view is kept; the buffer wrapper is disposed once the view has been
					// acquired.
					readView = buffer.AcquireReadView();
				}
			}
			finally
			{
				handle.Free();
			}
			return readView;
		}
	}
}
