/*
 * Capture source whose CreateReader returns an IDisposable reader, which the caller disposes when
 * done.
 */
using System.Resources;

namespace SeldaVik.Core.Multimedia {
	public interface ICaptureFrameSource {
		ICaptureFrameReader CreateReader( );
	}
}
