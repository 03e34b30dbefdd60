/*
 * Render window behaviour that only remembers the window it is attached to: Attach stores the
 * given window, and Detatch clears the field whatever window is passed.
 */
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Desktop;
using SharpDX.Direct3D11;
using System.Windows.Forms;

public sealed class SplahScreenWindowBehaviour : SeldaVik.Graphics.Direct3D11.Desktop.IRenderWindowBehaviour
{
    private readonly Direct3D11GraphicsDevice graphicsDevice;
    private RenderWindow attachedWindow;

    public SplahScreenWindowBehaviour(Direct3D11GraphicsDevice graphicsDevice)
    {            
        this.graphicsDevice = graphicsDevice;
    }

    public void Attach(RenderWindow renderWindow)
    {
        attachedWindow = renderWindow;
    }

    public void Detatch(RenderWindow renderWindow)
    {
        attachedWindow = null;
    }
}
