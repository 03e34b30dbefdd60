/*
 * Disposable reader that hands out captured frames through the FrameReceived event.
 */
using System;
using System.Resources;

namespace SeldaVik.Core.Multimedia {
	public interface ICaptureFrameReader: IDisposable {
		event EventHandler< CaptureFrameEventArgs > FrameReceived;
	}
}
