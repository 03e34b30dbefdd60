/*
 * Collects a post-processing chain: units are registered, and arbitrary actions on the processor
 * context are attached as commands.
 */
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    [ComVisible(false)] // not visible to COM components
    public interface IScenePostProcessorRegisterContext
    {
        void Register(IScenePostProcessorUnit processorUni);
        void AttachCommand(Action<IScenePostProcessorContext> processorContextAction);
    }
}
