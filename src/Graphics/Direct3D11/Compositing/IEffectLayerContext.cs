/*
 * Layer-building context: Register adds an effect unit, and AttachCommand takes an action that
 * operates on an IEffectProcessorContext.
 */
using System;
using System.Resources;

namespace SeldaVik.Graphics.Direct3D11.Compositing {
    public interface IEffectLayerContext {
        void Register( IEffectUnit effectUnit );
        void AttachCommand( Action<IEffectProcessorContext> processorContextAction );
    }
}
