/*
 * Invokes spreads of render delegates against an ImmediateRenderer. When the renderer has an
 * active index range, only that range is covered; otherwise every slot is. Ranges are half-open:
 * MinimumValue is included and MaximumValue is not, so a range of 2 to 5 calls slots 2, 3 and 4.
 * Null delegates are skipped.
 */
using System;
using Sn = System.Numerics;
using SeldaVik.Core.Collections;
using SharpDX;
using SharpDX.Direct2D1;
using SeldaVik.Core.Maths;
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct2D
{
    [ComVisible(false)]
    public static class DelegateExtensionMethods
    {
        public static void RenderAll(this Spread<RenderDelegate> renderDelegates, ImmediateRenderer renderer)
        {
            var buffer = renderDelegates.Buffer;
            var count = renderDelegates.SliceCount;
            
            for (int i = 0; i < count; i++)
            {
                if (buffer[i] != null)
                    buffer[i](renderer);
            }
        }

        public static void RenderRange(this Spread<RenderDelegate> renderDelegates, ImmediateRenderer renderer)
        {
            if (renderer.HasRange)
            {
                var range = renderer.GetRange();

                // will this overrun the array?
                if (range.MinimumValue >= 0 && range.MaximumValue <= renderDelegates.SliceCount)
                {
                    var delegates = renderDelegates.Buffer;

                    for (int i = range.MinimumValue; i < range.MaximumValue; i++)
                        if (delegates[i] != null)
                            delegates[i](renderer);
                }
                else
                {
                    for (int i = range.MinimumValue; i < range.MaximumValue; i++)
                        if (renderDelegates[i] != null)
                            renderDelegates[i](renderer);
                }

            }
            else
                RenderAll(renderDelegates, renderer);
        }

        public static void RenderRange(this ImmediateRenderer renderer, int defaultCount, Action<ImmediateRenderer, int> indexedRenderAction)
        {
            if (renderer.HasRange)
            {
                var range = renderer.GetRange();

                for (int i = range.MinimumValue; i < range.MaximumValue; i++)
                    indexedRenderAction(renderer, i);
            }
            else
            {
                // Without a range, the action runs once for each index from 0 to defaultCount - 1;
                // with a zero or negative count it never runs.
                for (int i = 0; i < defaultCount; i++)
                    indexedRenderAction(renderer, i);
            }
        }       
    }
}
