/*
 * Disposable reader whose Read takes a frame index and a raw destination pointer with no length,
 * so the caller must supply a large enough buffer.
 */
using System;
using System.Resources;

namespace SeldaVik.Core.Multimedia {
	public interface IVideoFrameReader: IDisposable {
		void Read( int frameIndex, IntPtr dataPointer );
	}
}
