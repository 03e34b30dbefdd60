/*
 * One named post-processing step with a descriptor; Apply reads an input texture, can use the
 * shared context, and writes to the output frame buffer.
 */
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    [ComVisible(false)] // not visible to COM components
    public interface IScenePostProcessorUnit
    {
        string Name { get; }
        ScenePostProcessorUnitDescriptor Descriptor { get; }
        void Apply(IScenePostProcessorContext context, Texture2dReadView input, FrameBufferView outputFrameBuffer);
    }
}
