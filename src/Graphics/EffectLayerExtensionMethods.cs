/*
 * Runs a spread of effect layer delegates in index order, all with the same layer context. A null
 * spread does nothing and null entries are skipped, so callers need not filter them.
 */
using SeldaVik.Core.Collections;
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11.Compositing
{
    [ComVisible(false)]
    public static class EffectLayerExtensionMethods
    {
        public static void ApplyAll(this Spread<EffectLayerDelegate> effectLayers, IEffectLayerContext layerContext)
        {
            if (effectLayers == null)
                return;

            for (int i = 0; i < effectLayers.Count; i++)
            {
                if (effectLayers[i] == null)
                    continue;

                effectLayers[i](layerContext);
            }
        }
    }
}
