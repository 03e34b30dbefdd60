/*
 * Records commands into groups and split commands. Methods that take a command struct receive it
 * by ref, which avoids a copy and lets the encoder update it.
 */
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using System.Resources;

namespace SeldaVik.Graphics.Direct3D11 {
    public interface IGraphicsCommandEncoder {
        void PushGroup( ref GraphicsCommandGroup commandGroup );
        void PopGroup( );
        void PushCommand( ref GraphicsCommand command );

        void BeginSplitCommand( ref GraphicsCommand command  );
        void EndSplitCommand( ref GraphicsCommand command );
    }
}
