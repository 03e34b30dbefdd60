/*
 * Generic frame decoder. DecodeFrame returns Success or Fail, and because result is an out
 * parameter it is assigned even on Fail, so check the return first.
 */
using System.Resources;

namespace SeldaVik.Core.Multimedia {
	public interface IVideoFrameDecoder<TFrame> {
		void WarmUp( ImageDescriptor descriptor );
		FrameDecodeResult DecodeFrame( FrameDecoderContext decoderContext, out TFrame result );
	}
}
