/*
 * Builds per-pass setter actions for an effect's variables, chosen by each variable's type name
 * and semantic. ProcessTextureShadersActions checks every variable once and keeps only the actions
 * that apply. When run with a TextureShaderContext, each action reads the current size, pass index
 * or textures from it and sets the variable.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime.Graph;
using SeldaVik.Graphics.Direct3D11.TextureShaders;
using SharpDX.Direct3D11;
using Buffer = System.Buffer;


namespace SeldaVik.Graphics.Direct3D11.Effects
{
    public static class TextureEffectActionFactory
    {
        public static List<Action<TextureShaderContext>> ProcessTextureShadersActions(Direct3D11GraphicsDevice graphicsDevice, IRootNodeContainer container, EffectInstance effect)
        {
            var actions = new List<Action<TextureShaderContext>>();
            for (int i = 0; i < effect.VariableCount; i++)
            {
                var action = TryGetTextureShaderContextActions(effect.GetVariableByIndex(i));
                if (action != null)
                    actions.Add(action);
            }

            return actions;
        }

        /// <summary>
        /// Returns null when no type and semantic pair matches, so that variable gets no action.
        /// </summary>
        private static Action<TextureShaderContext> TryGetTextureShaderContextActions(EffectVariable effectVar)
        {
            if (effectVar.TypeName == "float2")
            {
                switch (effectVar.Semantic)
                {
                    case "TARGETSIZE": return (ctx) => effectVar.TrySetVector2(new(ctx.OutputSize.Width, ctx.OutputSize.Height));
                    // For a 1920 by 1080 target this sets (1/1920, 1/1080), about (0.00052,
                    // 0.00093).
                    case "INVTARGETSIZE": return (ctx) => effectVar.TrySetVector2(new(1.0f / ctx.OutputSize.Width, 1.0f / ctx.OutputSize.Height));
                }
            }

            if (effectVar.TypeName == "int")
            {
                switch (effectVar.Semantic)
                {
                    case "PASSINDEX": return (ctx) => effectVar.TrySetInt(ctx.PassIndex);
                    case "REPEATINDEX": return (ctx) => effectVar.TrySetInt(ctx.RepeatIndex);
                }
            }

            if (effectVar.TypeName == "float4")
            {
                // Packs size and inverse size into one value: 800 by 600 gives (800, 600, 0.00125,
                // 0.00167).
                if (effectVar.Semantic == "TARGETSIZE")
                    return (ctx) => effectVar.TrySetVector4(new(ctx.OutputSize.Width, ctx.OutputSize.Height, 1.0f / ctx.OutputSize.Width, 1.0f / ctx.OutputSize.Height));
            }

            if (effectVar.TypeName == "Texture2D")
            {
                switch (effectVar.Semantic)
                {
                    // A null texture is passed as IntPtr.Zero.
                    case "INITIAL": return (ctx) => effectVar.TrySetShaderResource(ctx.InitialTexture?.View.NativePointer ?? IntPtr.Zero);
                    case "PREVIOUS": return (ctx) => effectVar.TrySetShaderResource(ctx.PreviousTexture?.View.NativePointer ?? IntPtr.Zero);
                }
                if (effectVar.Semantic != null && effectVar.Semantic.StartsWith("PASSRESULT"))
                {
                    // The index follows the prefix: PASSRESULT2 gives idx 2, while a bare
                    // PASSRESULT leaves an empty string, TryParse fails and no action is returned.
                    if (Int32.TryParse(effectVar.Semantic.Replace("PASSRESULT", ""), out var idx))
                    {
                        return (ctx) =>
                        {
                            // The pass result is looked up each time the action runs, not when it
                            // is built.
                            var view = ctx.GetPassResult(idx);
                            effectVar.TrySetShaderResource(view?.NativePointer ?? IntPtr.Zero);
                        };
                    }
                }
            }

            return null;
        }
    }
}
