/*
 * Command processor that exposes a single Flush operation.
 */
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using System.Resources;

namespace SeldaVik.Graphics.Direct3D11 {
    public interface IGraphicsCommandProcessor {
        void Flush( );
    }
}
