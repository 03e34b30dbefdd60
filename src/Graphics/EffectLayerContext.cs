/*
 * Collects effect commands in order for EffectProcessorContext.Apply to replay. Register and
 * AttachCommand append to one list, so units and context actions run interleaved in exactly the
 * order they were added. Commands hands out that same list, so a reader sees later Clear or
 * Register calls.
 */
using SeldaVik.Core;
using SeldaVik.Graphics.Direct3D11;
using SharpDX;
using System;
using System.Collections.Generic;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11.Compositing
{
    using SeldaVik.Core.Collections;
    using SeldaVik.Graphics.Direct3D11;

    [ComVisible(false)]
    public class EffectLayerContext:IEffectLayerContext
    {
        public IReadOnlyList<EffectCommand> Commands
        {
            get { return allCommands; }
        }


        /// <summary>
        /// Nothing here checks for null or duplicates. A unit registered twice runs as two passes.
        /// </summary>
        List<EffectCommand> allCommands = new List<EffectCommand>();

        /// <summary>
        /// Must run before each rebuild, or the previous frame's commands are replayed again.
        /// </summary>
        public void Clear()
        {
            allCommands.Clear();
        }

        public void Register(IEffectUnit effectUnit)
        {
            allCommands.Add(EffectCommand.Unit(effectUnit));
        }

        public void AttachCommand(Action<IEffectProcessorContext> processorContextAction)
        {
            allCommands.Add(EffectCommand.ContextCommand(processorContextAction));
        }
    }
}
