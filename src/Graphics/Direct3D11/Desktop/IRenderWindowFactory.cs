/*
 * Creates a RenderWindow for an INamed source from the given creation options.
 */
using SeldaVik.Core;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using System.Resources;

namespace SeldaVik.Graphics.Direct3D11.Desktop {
    public interface IRenderWindowFactory {
        RenderWindow CreateRenderWidow( INamed source, RenderWindowCreationOptions creationOptions );
    }
}
