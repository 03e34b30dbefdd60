/*
 * Swap chain state of a control: its frame buffer, a Direct2D target bitmap and the native handle,
 * plus events raised around presentation.
 */
using SeldaVik.Core.Attributes;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using System;
using System.Resources;

namespace SeldaVik.Graphics.Direct3D11 {
    [Name( "swapchain" )]
    public interface ISwapChainControlState {
        FrameBufferView FrameBuffer { get; }
        SharpDX.Direct2D1.Bitmap1 RenderBitmap { get; }
        IntPtr ControlHandle { get; }

        event EventHandler Presenting;
        event EventHandler Presented;
    }
}
