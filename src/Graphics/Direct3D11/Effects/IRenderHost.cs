/*
 * Disposable host that is applied to a Direct3D11 graphics context through Apply.
 */
using System;
using System.Resources;

namespace SeldaVik.Graphics.Direct3D11.Effects {
    public interface IRenderHost: IDisposable {
        void Apply( Direct3D11GraphicsContext graphicsContext );
    }
}
