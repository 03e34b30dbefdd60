/*
 * Single effect step. Descriptor describes the step, and Apply processes an input texture view
 * within a processor context.
 */
using SeldaVik.Graphics.Direct3D11;
using System.CodeDom.Compiler;
using System.Resources;

namespace SeldaVik.Graphics.Direct3D11.Compositing {
    public interface IEffectUnit {
        EffectUnitDescriptor Descriptor { get;  }
        void Apply( IEffectProcessorContext process, Texture2dReadView input );
    }
}
