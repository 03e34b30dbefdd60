/*
 * Processor-side state for effects: the current mask texture and dry/wet amount, an override for a
 * custom mask, and cleanup actions that are appended for later.
 */
using SeldaVik.Core.Graphics;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using System;
using System.CodeDom.Compiler;
using System.Resources;

namespace SeldaVik.Graphics.Direct3D11.Compositing {
    public interface IEffectProcessorContext {
        Texture2dReadView MaskTexture { get; }
        float DryWet { get; }

        void ApplyCustomMask( Texture2dReadView maskTexture );

        void AppendCustomCleanTask( Action customCleanTaskAction );
        
        /// <summary>
        /// PushDryWet and PopDryWet form a pair, so each push should be matched by a pop.
        /// </summary>
        void PushDryWet( float dryWet, OpacityOperationMode mode );
        void PopDryWet( );
    }
}
