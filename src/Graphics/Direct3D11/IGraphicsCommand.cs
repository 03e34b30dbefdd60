/*
 * Graphics work expressed either as a delegate or as a named command object. Both run against a
 * Direct3D11GraphicsContext.
 */
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using System.Resources;

namespace SeldaVik.Graphics.Direct3D11 {
    public delegate void GraphicsCommandDelegate( Direct3D11GraphicsContext graphicsContext );
    
    public interface IGraphicsCommand {
        string Name { get; }
        void Execute( Direct3D11GraphicsContext graphicsContext );
    }
}
