/*
 * Options for creating a render window: composition mode, preference for flip-sequential
 * presentation, and whether Direct2D and Direct3D rendering are enabled.
 */
using SeldaVik.Core.Serialization;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using System.Resources;

namespace SeldaVik.Graphics.Direct3D11.Desktop {
    /// <summary>
    /// Disabled is value 0, so a default-initialized options struct has composition disabled and
    /// every bool set to false.
    /// </summary>
    public enum WindowCompositionMode {
        Disabled, Opaque, AlphaBlend
    }

    public struct RenderWindowCreationOptions {
        public WindowCompositionMode CompositionMode;
        public bool PreferFlipSequential;
        public bool EnableDirect2d;
        public bool EnableDirect3dRendering;
    }


}
