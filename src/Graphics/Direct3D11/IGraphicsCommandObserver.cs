/*
 * Observer notified at the begin and end of commands, with the context and a long command id, and
 * at group boundaries. Commands arrive by ref, so no struct copy is made.
 */
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using System.Resources;

namespace SeldaVik.Graphics.Direct3D11 {
    public interface IGraphicsCommandObserver {
        void Begin( Direct3D11GraphicsContext graphicsContext, long commandId, ref GraphicsCommand command );
        void End( Direct3D11GraphicsContext graphicsContext, long commandId, ref GraphicsCommand command );

        void BeginGroup( ref GraphicsCommandGroup group );
        void EndGroup( );
    }
}
