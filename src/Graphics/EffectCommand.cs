/*
 * Tagged command for an effect chain. It is either a unit to run as a render pass or an action run
 * against the processor context. EffectProcessorContext.Apply switches on CommandType and reads
 * only the matching field.
 */
using SeldaVik.Graphics.Direct3D11;
using SharpDX;
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics
{
    using SeldaVik.Core.Collections;
    using SeldaVik.Graphics.Direct3D11;
    using SeldaVik.Graphics.Direct3D11.Compositing;

    [ComVisible(false)]
    public struct EffectCommand
    {
        public EffectCommandType CommandType;
        public IEffectUnit EffectUnit;
        /// <summary>
        /// Runs in list order between unit passes, so what it changes applies to the units after
        /// it.
        /// </summary>
        public Action<IEffectProcessorContext> ContextAction;

        public static EffectCommand Unit(IEffectUnit EffectUnit)
        {
            return new EffectCommand() { CommandType = EffectCommandType.EffectUnit, EffectUnit = EffectUnit };
        }

        public static EffectCommand ContextCommand(Action<IEffectProcessorContext> contextAction)
        {
            return new EffectCommand() { CommandType = EffectCommandType.ContextCommand, ContextAction = contextAction };
        }
    }
}
