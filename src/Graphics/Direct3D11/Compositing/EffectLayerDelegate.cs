/*
 * Callback that builds an effect layer through the given context's Register and AttachCommand.
 */
using System.Resources;

namespace SeldaVik.Graphics.Direct3D11.Compositing {
    public delegate void EffectLayerDelegate( IEffectLayerContext context );
}
