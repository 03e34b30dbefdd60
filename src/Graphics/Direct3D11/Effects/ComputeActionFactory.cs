/*
 * Scans every variable of an effect and, for each uint variable whose semantic is
 * OUTPUTELEMENTCOUNT, builds an action that writes the context's output element count into it.
 * Variables that do not match produce no action, so an effect without that variable yields an
 * empty list.
 */
using System;
using System.Collections.Generic;
using SeldaVik.Core;
using SeldaVik.Graph.Interface;

namespace SeldaVik.Graphics.Direct3D11.Effects
{
    public static class ComputeActionFactory
    {
        public static List<Action<ComputeRenderContext>> ProcessLayerContextActions(Direct3D11GraphicsDevice graphicsDevice, IRootNodeContainer container,
         EffectInstance effect)
        {
            var actions = new List<Action<ComputeRenderContext>>();
            for (int i = 0; i < effect.VariableCount; i++)
            {
                var c = TryGetLayerContextActions(effect.GetVariableByIndex(i));
                if (c != null) actions.Add(c);
            }
            return actions;
        }

        private static Action<ComputeRenderContext> TryGetLayerContextActions(EffectVariable effectVar)
        {
            // Both the type name and the semantic must match these strings exactly.
            if (effectVar.TypeName == "uint" && effectVar.Semantic == "OUTPUTELEMENTCOUNT")
            {
                // The int count is cast to uint. The lambda captures effectVar, so every call
                // writes to that same variable.
                return gS => effectVar.TrySetUInt((uint)gS.OutputElementCount);
            }
            return null;
        }
    }

    /// <summary>
    /// Mutable holder that a renderer fills before invoking the context actions.
    /// </summary>
    public class ComputeRenderContext
    {
        public int OutputElementCount;

        public StructuredBufferWriteView OutputView;
    }
}
