/*
 * Pluggable RenderWindow behaviour that Attach adds to a window and Detatch removes from the same
 * window.
 */
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using System.Resources;

namespace SeldaVik.Graphics.Direct3D11.Desktop {
    public interface IRenderWindowBehaviour {
        void Attach( RenderWindow renderWindow );
        void Detatch( RenderWindow renderWindow );
    }
}
