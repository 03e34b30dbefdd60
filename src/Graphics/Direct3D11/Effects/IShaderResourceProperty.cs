/*
 * Shader resource property that is bound to and unbound from a graphics context through Attach and
 * Detach.
 */
using System.Resources;

namespace SeldaVik.Graphics.Direct3D11.Effects {
    public interface IShaderResourceProperty {
        void Attach( Direct3D11GraphicsContext context );
        void Detach( Direct3D11GraphicsContext context );
    }
}
