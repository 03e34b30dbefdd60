/*
 * Video source that exposes its VideoInformation and creates disposable readers on demand.
 */
using System.Resources;

namespace SeldaVik.Core.Multimedia {
	public interface IVideoFrameSource {
		VideoInformation VideoInformation { get; }
		IVideoFrameReader CreateReader( );
	}
}
