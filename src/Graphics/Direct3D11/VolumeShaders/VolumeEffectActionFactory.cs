/*
 * Scans every variable of an effect instance and builds a delegate for each one it recognizes by
 * type name and semantic; the delegate copies a value from a VolumeShaderContext into that
 * variable. float3 variables with TARGETSIZE or INVTARGETSIZE receive the output size or its
 * per-axis reciprocal. Texture3D variables with INITIAL, PREVIOUS or PASSRESULTn receive the
 * native view pointer of the matching texture, or a zero pointer when there is none. Variables
 * that match none of these get no delegate. Running the returned list against a context pushes
 * that context's current state into the effect.
 */
using System;
using System.Collections.Generic;
using SharpDX;

using SeldaVik.Core;
using SeldaVik.Graph;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime.Graph;

using SeldaVik.Graphics.Direct3D11.Effects;
using SeldaVik.Graphics.Direct3D11.TextureShaders;

namespace SeldaVik.Graphics.Direct3D11.VolumeShaders
{
    public static class VolumeEffectActionFactory
    {
        public static List<Action<VolumeShaderContext>> ProcessTextureShadersActions(Direct3D11GraphicsDevice graphicsDevice,
            IRootNodeContainer container,
            EffectInstance effect)
        {
            List<Action<VolumeShaderContext>> effectPinActions = new List<Action<VolumeShaderContext>>();

            // The list follows variable index order, and unrecognized variables are skipped.
            for (int i = 0; i < effect.VariableCount; i++)
            {
                var action = TryGetTextureShaderContextActions(effect.GetVariableByIndex(i));
                if (action != null)
                {
                    effectPinActions.Add(action);
                }
            }

            return effectPinActions;
        }

        static Action<VolumeShaderContext> TryGetTextureShaderContextActions(EffectVariable effectVar)
        {
            switch (effectVar.TypeName)
            {
                case "float3": // Vector3
                    switch (effectVar.Semantic)
                    {
                        case "TARGETSIZE":
                            // The lambda captures effectVar, so the variable is looked up once
                            // here and reused on every call.
                            return ctx =>
                            {
                                effectVar.TrySetVector3(new Vector3(ctx.OutputSize.X, ctx.OutputSize.Y, ctx.OutputSize.Z));
                            };
                        case "INVTARGETSIZE":
                            return ctx =>
                            {
                                // Each axis is inverted on its own. A 64x32x16 output gives
                                // (0.015625, 0.03125, 0.0625), and a zero axis gives infinity
                                // because float division does not throw.
                                effectVar.TrySetVector3(new Vector3(1f / ctx.OutputSize.X, 1f / ctx.OutputSize.Y, 1f / ctx.OutputSize.Z));
                            };
                        default:
                            break;
                    }
                    break;
                case "Texture3D": // Texture3D
                    switch (effectVar.Semantic)
                    {
                        case "INITIAL":
                            return ctx =>
                            {
                                // A null context texture becomes IntPtr.Zero, so the delegate
                                // never reads through a missing texture.
                                effectVar.TrySetShaderResource(ctx.InitialTexture == null ? System.IntPtr.Zero : ctx.InitialTexture.View.NativePointer);
                            };
                        case "PREVIOUS":
                            return ctx =>
                            {
                                effectVar.TrySetShaderResource(ctx.PreviousTexture == null ? System.IntPtr.Zero : ctx.PreviousTexture.View.NativePointer);
                            };
                        default:
                            if (effectVar.Semantic != null && effectVar.Semantic.StartsWith("PASSRESULT"))
                            {
                                int idx;
                                // The index is whatever follows the prefix: "PASSRESULT2" gives 2
                                // and reads the third recorded result. A bare "PASSRESULT" or a
                                // non-integer suffix yields no delegate.
                                if (int.TryParse(effectVar.Semantic.Replace("PASSRESULT", ""), out idx))
                                {
                                    return ctx =>
                                    {
                                        // idx is fixed when the delegate is built; an index beyond
                                        // the results recorded so far gives null and therefore a
                                        // zero pointer.
                                        var passResult = ctx.GetPassResult(idx);
                                        effectVar.TrySetShaderResource(passResult == null ? System.IntPtr.Zero : passResult.NativePointer);
                                    };
                                }
                            }
                            break;
                    }
                    break;
                default:
                    // Other type names return at once, while a known type with an unmatched
                    // semantic falls through to the null below.
                    return null;
            }

            return null;
        }
    }
}
