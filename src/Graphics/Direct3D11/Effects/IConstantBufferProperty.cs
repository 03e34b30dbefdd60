/*
 * Property that writes its own part of a constant buffer through WritePart.
 */
using System.Resources;

namespace SeldaVik.Graphics.Direct3D11.Effects {
    public interface IConstantBufferProperty {
        void WritePart( );
    }
}
