/*
 * Turns the variables of a compiled effect into graph inputs, and returns actions that copy those
 * inputs back into the effect. Each public method walks the effect's variables by index and passes
 * each one to a private builder. It keeps only non-null results, so the list follows variable
 * order with skipped variables left out. The builder switches on the shader type name, creates a
 * data sink or parameter on the container seeded from the variable's current value, and returns a
 * closure. Each closure reads its input when invoked, not when created, and writes it into the
 * variable. The spread builder's closures take an element index, so a caller picks one element of
 * every input spread per call.
 */
namespace SeldaVik.Graphics.Direct3D11.Effects
{
    using System;
    using System.Collections.Generic;
    using SharpDX;
    using SharpDX.Direct3D11;
    using SeldaVik.API;
    using SeldaVik.Core;
    using SeldaVik.Core.Collections;
    using SeldaVik.Graph.Interface;
    using SeldaVik.Graphics.Direct3D11;
    using SeldaVik.Runtime.Graph;

    /// <summary>
    /// Holds no state of its own; everything a returned action needs is captured in its closure,
    /// namely the effect variable and the sink or parameter created for it.
    /// </summary>
    public static class EffectActionFactory
    {
        /// <summary>
        /// Pins and parameters are created on the container during this call, one per handled
        /// variable. Running the returned actions later only pushes the inputs' current values into
        /// the effect. To upload every value, run the whole list, in any order, since each action
        /// touches its own variable only.
        /// </summary>
        public static List<Action> ProcessStandardPinActions(Direct3D11GraphicsDevice graphicsDevice, IRootNodeContainer container, EffectInstance effect)
        {
            var list = new List<Action>();
            // The count is read once, so the loop covers the variables present when the call
            // starts.
            var count = effect.VariableCount;
            for (int i = 0; i < count; i++)
            {
                var effectVar = effect.GetVariableByIndex(i);
                var act = TryGetInputResult(graphicsDevice, container, effectVar);
                // A null result marks a variable that gets no input: it carries a semantic, or its
                // type name matches no case.
                if (act != null) list.Add(act);
            }
            return list;
        }
        
        /// <summary>
        /// Same walk as the single-value version, but inputs are created as spreads where the
        /// builder chooses pins. Each action needs the index of the spread element to upload, and
        /// every action in the list should get the same index so all variables come from one
        /// element set.
        /// </summary>
        public static List<Action<int>> ProcessStandardPinActionsSpread(Direct3D11GraphicsDevice graphicsDevice, IRootNodeContainer container, EffectInstance effect)
        {
            var list = new List<Action<int>>();
            var count = effect.VariableCount;
            for (int i = 0; i < count; i++)
            {
                var effectVar = effect.GetVariableByIndex(i);
                var act = TryGetInputResultAsSpread(graphicsDevice, container, effectVar);
                if (act != null) list.Add(act);
            }
            return list;
        }
        
        /// <summary>
        /// Decides from semantic, annotations and type name whether and how to expose one variable.
        /// It returns the uploading closure, or null when the variable is skipped. The matching
        /// input is created on the container as a side effect before the closure is returned.
        /// </summary>
        private static Action TryGetInputResult(Direct3D11GraphicsDevice graphicsDevice, IRootNodeContainer container, EffectVariable effectVar)
        {
            //ignore internal parameters and 'sampler' and textures bound by technique
            if (!string.IsNullOrEmpty(effectVar.Semantic)) return null;
            
            var pinDefaultName = effectVar.Name;
            // The pin name starts as the variable's own name. Passing it by ref lets the
            // annotation call replace it with the "uiname" value.
            effectVar.TryGetStringAnnotationByName("uiname", ref pinDefaultName);
            
            var asParam = false;
            // The flag starts false, so a variable becomes a pin unless it explicitly carries an
            // "asparam" annotation that sets it.
            effectVar.TryGetBoolAnnotationByName("asparam", ref asParam);
            var asPin = !asParam;
            
            var typeName = effectVar.TypeName;
            // The cases compare exact type-name strings. Any other type, such as float3x3 or an
            // unlisted resource type, falls through to the null at the end.
            switch (typeName)
            {
                case "float4x4":
                {
                    // Matrices always become a data sink defaulting to identity. Neither asparam
                    // nor the value currently stored in the effect plays any part here.
                    var mat44 = container.CreateDataSink<Matrix>(pinDefaultName, Matrix.Identity);
                    return () => effectVar.TrySetMatrix(mat44.Value);
                }
                case "bool":
                {
                    var fl = false;
                    // The value read here becomes the default of the new input, so the pin starts
                    // with the value the effect already holds.
                    effectVar.TryGetBool(out fl);
                    // Both branches return the same closure shape. They differ only in whether the
                    // container makes a data sink (pin) or a parameter, and both read .Value each
                    // time the action runs.
                    if (asPin)
                    {
                        var flVar = container.CreateDataSink<bool>(pinDefaultName, fl);
                        return () => effectVar.TrySetBool(flVar.Value);
                    }
                    else
                    {
                        var flVar = container.CreateParameter<bool>(pinDefaultName, fl);
                        return () => effectVar.TrySetBool(flVar.Value);
                    }
                }
                case "float":
                {
                    var fl = 0.0f;
                    effectVar.TryGetFloat(out fl);
                    if (asPin)
                    {
                        var flVar = container.CreateDataSink<float>(pinDefaultName, fl);
                        return () => effectVar.TrySetFloat(flVar.Value);
                    }
                    else
                    {
                        var flVar = container.CreateParameter<float>(pinDefaultName, fl);
                        return () => effectVar.TrySetFloat(flVar.Value);
                    }
                }
                case "int":
                {
                    var fl = 0;
                    effectVar.TryGetInt(out fl);
                    if (asPin)
                    {
                        var flVar = container.CreateDataSink<int>(pinDefaultName, fl);
                        return () => effectVar.TrySetInt(flVar.Value);
                    }
                    else
                    {
                        var flVar = container.CreateParameter<int>(pinDefaultName, fl);
                        return () => effectVar.TrySetInt(flVar.Value);
                    }
                }
                case "uint":
                {
                    // The effect value is fetched as an int and reinterpreted. In the default
                    // unchecked context, an int of -1 becomes a uint default of 4294967295, and no
                    // exception is raised.
                    uint fl = 0;
                    var intFl = 0;
                    effectVar.TryGetInt(out intFl);
                    fl = (uint)intFl;
                    if (asPin)
                    {
                        var flVar = container.CreateDataSink<uint>(pinDefaultName, fl);
                        // The cast back keeps the bit pattern. A pin value of 3000000000 is
                        // written as the int -1294967296, which the shader sees as the same 32-bit
                        // uint.
                        return () => effectVar.TrySetInt((int)flVar.Value);
                    }
                    else
                    {
                        var flVar = container.CreateParameter<uint>(pinDefaultName, fl);
                        return () => effectVar.TrySetInt((int)flVar.Value);
                    }
                }
                case "float2":
                {
                    var vec2 = SharpDX.Vector2.Zero;
                    effectVar.TryGetVector2(out vec2);
                    if (asPin)
                    {
                        var vec2Var = container.CreateDataSink<SharpDX.Vector2>(pinDefaultName, new SharpDX.Vector2(vec2.X, vec2.Y));
                        return () => effectVar.TrySetVector2(vec2Var.Value);    
                    }
                    else
                    {
                        var vec2Var = container
                            .CreateParameter<SharpDX.Vector2>(pinDefaultName, new SharpDX.Vector2(vec2.X, vec2.Y));
                        return () => effectVar.TrySetVector2(vec2Var.Value);    
                    }
                    
                }
                case "float3":
                {
                    var vec3 = SharpDX.Vector3.Zero;
                    effectVar.TryGetVector3(out vec3);
                    // "color" and "premul" are read for every float3, but they only matter on the
                    // pin path. The parameter branch below ignores both.
                    var isColor = false;
                    effectVar.TryGetBoolAnnotationByName("color", ref isColor);
                    var isPremultipliedColor = false;
                    effectVar.TryGetBoolAnnotationByName("premul", ref isPremultipliedColor);
                    
                    if (asPin)
                    {
                        if (isColor)
                        {
                            if (isPremultipliedColor)
                            {
                                // The shader's three components are seeded as an opaque color with
                                // alpha 1, so premultiplying leaves the initial value unchanged.
                                var col = container.CreateDataSink<SharpDX.Color4>(pinDefaultName, new SharpDX.Color4(vec3.X, vec3.Y, vec3.Z, 1.0f));
                                // RGB is multiplied by alpha and the alpha itself is dropped. A
                                // pin color of (1, 0.5, 0, 0.5) uploads (0.5, 0.25, 0).
                                return () => effectVar.TrySetVector3(new SharpDX.Vector3(col.Value.Red * col.Value.Alpha,
                                                                                         col.Value.Green * col.Value.Alpha,
                                                                                         col.Value.Blue * col.Value.Alpha));
                            }
                            else
                            {
                                var col = container.CreateDataSink<SharpDX.Color4>(pinDefaultName, new SharpDX.Color4(vec3.X, vec3.Y, vec3.Z, 1.0f));
                                // ToVector3 keeps only RGB, so any alpha set on the pin has no
                                // effect on the uploaded value.
                                return () => effectVar.TrySetVector3(col.Value.ToVector3());    
                            }
                            
                        }
                        else
                        {
                            var vec3var = container.CreateDataSink<SharpDX.Vector3>(pinDefaultName, new SharpDX.Vector3(vec3.X, vec3.Y, vec3.Z));
                            return () => effectVar.TrySetVector3(vec3var.Value);    
                        } 
                    }
                    else
                    {
                        // As a parameter, a float3 stays a plain vector even when it is annotated
                        // as a color.
                        var vec3var = container
                            .CreateParameter<SharpDX.Vector3>(pinDefaultName, new SharpDX.Vector3(vec3.X, vec3.Y, vec3.Z));
                        return () => effectVar.TrySetVector3(vec3var.Value);
                    }
                }
                case "float4":
                {
                    var vec4 = SharpDX.Vector4.Zero;
                    effectVar.TryGetVector4(out vec4);
                    
                    var isColor = false;
                    effectVar.TryGetBoolAnnotationByName("color", ref isColor);

                    var isPremultipliedColor = false;
                    effectVar.TryGetBoolAnnotationByName("premul", ref isPremultipliedColor);
                    
                    // The float4 case never consults asPin, so every float4 becomes a data sink.
                    // The color annotation only chooses between a color pin and a vector pin.
                    if (isColor)
                    {
                        if (isPremultipliedColor)
                        {
                            var col = container
                                .CreateDataSink<SharpDX.Color4>(pinDefaultName, new SharpDX.Color4(vec4.X, vec4.Y, vec4.Z, vec4.W));
                            // Color4.Premultiply scales RGB by alpha and keeps alpha. A pin color
                            // of (1, 0.5, 0, 0.5) uploads (0.5, 0.25, 0, 0.5).
                            return () =>
                                effectVar.TrySetVector4((SharpDX.Vector4)SharpDX.Color4.Premultiply(col.Value));
                        }
                        else
                        {
                            var col = container
                                .CreateDataSink<SharpDX.Color4>(pinDefaultName, new SharpDX.Color4(vec4.X, vec4.Y, vec4.Z, vec4.W));
                            // The explicit cast maps Red, Green, Blue and Alpha to X, Y, Z and W
                            // unchanged.
                            return () => effectVar.TrySetVector4((SharpDX.Vector4)col.Value);    
                        }
                    }
                    else
                    {
                        // The generic argument is inferred as Vector4 from the seed value, so this
                        // sink has the same type as a vector-typed pin.
                        var vec4var = container.CreateDataSink(pinDefaultName, vec4);
                        return () => effectVar.TrySetVector4(vec4var.Value);    
                    }
                }
                case "Texture1D":
                case "Texture1DArray":
                {
                    // The pin starts with no view. While it is null, the null-conditional chain
                    // passes IntPtr.Zero to the effect instead of dereferencing.
                    var tex1Var = container.CreateDataSink<Texture1dReadView>(pinDefaultName, null);
                    return () => effectVar.TrySetShaderResource(tex1Var.Value?.View.NativePointer ?? IntPtr.Zero);
                }
                case "Texture2D":
                case "Texture2DArray":
                case "TextureCube":
                {
                    var tex2Var = container
                        .CreateDataSink<Texture2dReadView>(pinDefaultName, graphicsDevice.DefaultTextures.WhiteTexture);
                    return () => effectVar.TrySetShaderResource(tex2Var.Value?.View.NativePointer ?? IntPtr.Zero);
                }
                case "Texture3D":
                {
                    var tex3Var = container.CreateDataSink<Texture3dReadView>(pinDefaultName, null);
                    return () => effectVar.TrySetShaderResource(tex3Var.Value?.View.NativePointer ?? IntPtr.Zero);
                }
                case "StructuredBuffer":
                {
                    var sbPinVar = container.CreateDataSink<StructuredBufferReadView>(pinDefaultName, null);
                    // Buffer views follow the same pattern as textures: a null default, and a zero
                    // pointer whenever no view is connected.
                    return () => effectVar.TrySetShaderResource(sbPinVar.Value?.View.NativePointer ?? IntPtr.Zero);
                }
                case "ByteAddressBuffer":
                {
                    var rbPin = container.CreateDataSink<RawBufferReadView>(pinDefaultName, null);
                    return () => effectVar.TrySetShaderResource(rbPin.Value?.View.NativePointer ?? IntPtr.Zero);
                }
                case "SamplerState":
                {
                    var smpPin = container.CreateDataSink<SamplerState>(pinDefaultName, null);
                    // A SamplerState exposes NativePointer directly, with no View step, so the
                    // chain is one level shorter than for resources.
                    return () => effectVar.TrySetSampler(smpPin.Value?.NativePointer ?? IntPtr.Zero);
                }
            }
            // Reached only for type names without a case. Callers treat it as "no input for this
            // variable".
            return null;
        }
        
        
        /// <summary>
        /// Mirrors the single-value builder. On the pin path, each sink holds a spread and the
        /// closure indexes it with k. On the parameter path, the input is a single value, and its
        /// closure ignores k and uploads the same value for every index.
        /// </summary>
        private static Action<int> TryGetInputResultAsSpread(Direct3D11GraphicsDevice graphicsDevice, IRootNodeContainer container, EffectVariable effectVar)
        {
            //ignore internal parameters and 'sampler' and textures bound by technique
            if (!string.IsNullOrEmpty(effectVar.Semantic)) return null;
            
            var pinDefaultName = effectVar.Name;
            effectVar.TryGetStringAnnotationByName("uiname", ref pinDefaultName);

            var asParam = false;
            effectVar.TryGetBoolAnnotationByName("asparam", ref asParam);
            var asPin = !asParam;
            
            var typeName = effectVar.TypeName;
            switch (typeName)
            {
                case "float4x4":
                {
                    var mat44 = container
                        .CreateDataSink<Spread<Matrix>>(pinDefaultName, Spread<Matrix>.SingleItem(Matrix.Identity));
                    return (k) => effectVar.TrySetMatrix(mat44.Value[k]);
                }
                case "bool":
                {
                    var fl = false;
                    effectVar.TryGetBool(out fl);
                    if (asPin)
                    {
                        var flVar = container
                            .CreateDataSink<Spread<bool>>(pinDefaultName, Spread<bool>.SingleItem(fl));
                        // The element is chosen by k on every call. The closure has no bounds
                        // handling of its own, so behaviour for indexes beyond the spread's length
                        // depends on Spread's indexer.
                        return (k) => effectVar.TrySetBool(flVar.Value[k]);
                    }
                    else
                    {
                        var flVar = container
                            .CreateParameter<bool>(pinDefaultName, fl);
                        // Parameters stay scalar in the spread variant, so the index is accepted
                        // only to fit the Action<int> shape.
                        return (k) => effectVar.TrySetBool(flVar.Value);
                    }
                }
                case "float":
                {
                    var fl = 0.0f;
                    effectVar.TryGetFloat(out fl);
                    if (asPin)
                    {
                        var flVar = container
                            .CreateDataSink<Spread<float>>(pinDefaultName, Spread<float>.SingleItem(fl));
                        return (k) => effectVar.TrySetFloat(flVar.Value[k]);                        
                    }
                    else
                    {
                        var flVar = container
                            .CreateParameter<float>(pinDefaultName, fl);
                        return (k) => effectVar.TrySetFloat(flVar.Value);
                    }
                }
                case "int":
                {
                    var fl = 0;
                    effectVar.TryGetInt(out fl);
                    if (asPin)
                    {
                        var flVar = container
                            .CreateDataSink<Spread<int>>(pinDefaultName, Spread<int>.SingleItem(fl));
                        return (k) => effectVar.TrySetInt(flVar.Value[k]);
                    }
                    else
                    {
                        var flVar = container
                            .CreateParameter<int>(pinDefaultName, fl);
                        return (k) => effectVar.TrySetInt(flVar.Value);
                    }
                }
                case "uint":
                {
                    var fl = 0u;
                    // Unlike the single-value builder, this path reads and writes uint directly,
                    // so no int reinterpretation takes place.
                    effectVar.TryGetUInt(out fl);
                    if (asPin)
                    {
                        var flVar = container
                            .CreateDataSink<Spread<uint>>(pinDefaultName, Spread<uint>.SingleItem(fl));
                        return (k) => effectVar.TrySetUInt(flVar.Value[k]);    
                    }
                    else
                    {
                        var flVar = container
                            .CreateParameter<uint>(pinDefaultName, fl);
                        return (k) => effectVar.TrySetUInt(flVar.Value);
                    }
                 
                }
                case "float2":
                {
                    var vec2 = SharpDX.Vector2.Zero;
                    effectVar.TryGetVector2(out vec2);
                    if (asPin)
                    {
                        var vec2Spread = new Spread<SharpDX.Vector2>();
                        // The default spread is filled through SetScalar from the effect's current
                        // value, rather than through SingleItem as most other cases do.
                        vec2Spread.SetScalar(new SharpDX.Vector2(vec2.X, vec2.Y));
                        var vec2Var = container
                            .CreateDataSink<Spread<SharpDX.Vector2>>(pinDefaultName, vec2Spread);
                        return (k) => effectVar.TrySetVector2(vec2Var.Value[k]);    
                    }
                    else
                    {
                        var vec2Var = container
                            .CreateParameter<SharpDX.Vector2>(pinDefaultName, new SharpDX.Vector2(vec2.X, vec2.Y));
                        return (k) => effectVar.TrySetVector2(vec2Var.Value);
                    }
                    
                }
                case "float3":
                {
                    var vec3 = SharpDX.Vector3.Zero;
                    effectVar.TryGetVector3(out vec3);
                    var isColor = false;
                    effectVar.TryGetBoolAnnotationByName("color", ref isColor);
                    if (asPin)
                    {
                        if (isColor)
                        {
                            // Here "premul" is only looked up for color pins, so it is never read
                            // for plain vectors or parameters.
                            var isPremultipliedColor = false;
                            effectVar.TryGetBoolAnnotationByName("premul", ref isPremultipliedColor);
                            if (isPremultipliedColor)
                            {
                                var col = container
                                    .CreateDataSink<Spread<SharpDX.Color4>>(pinDefaultName, Spread<SharpDX.Color4>.SingleItem(new SharpDX.Color4(vec3.X, vec3.Y, vec3.Z, 1.0f)));
                                // col.Value[k] is evaluated once per use, six times in total, and
                                // each use reads the current spread. The result is RGB scaled by
                                // that element's alpha, with alpha dropped.
                                return (k) => effectVar.TrySetVector3(new SharpDX.Vector3(col.Value[k].Red * col.Value[k].Alpha,
                                                                                          col.Value[k].Green * col.Value[k].Alpha,
                                                                                          col.Value[k].Blue * col.Value[k].Alpha));
                            }
                            else
                            {
                                var col = container
                                    .CreateDataSink<Spread<SharpDX.Color4>>(pinDefaultName, Spread<SharpDX.Color4>.SingleItem(new SharpDX.Color4(vec3.X, vec3.Y, vec3.Z, 1.0f)));
                                return (k) => effectVar.TrySetVector3(col.Value[k].ToVector3());    
                            }
                            
                            
                        }
                        else
                        {
                            var vec3Spread = new Spread<SharpDX.Vector3>();
                            vec3Spread.SetScalar(new SharpDX.Vector3(vec3.X, vec3.Y, vec3.Z));
                            var vec3Var = container
                                .CreateDataSink<Spread<SharpDX.Vector3>>(pinDefaultName, vec3Spread);
                            return (k) => effectVar.TrySetVector3(vec3Var.Value[k]);
                        }
                    }
                    else
                    {
                        var vec3Var = container
                            .CreateParameter<SharpDX.Vector3>(pinDefaultName, new SharpDX.Vector3(vec3.X, vec3.Y, vec3.Z));
                        return (k) => effectVar.TrySetVector3(vec3Var.Value);
                    }
                }
                case "float4":
                {
                    var vec4 = SharpDX.Vector4.Zero;
                    // Like the single-value float4 case, this branch never consults asPin, so
                    // every float4 becomes a spread data sink.
                    effectVar.TryGetVector4(out vec4);
                    
                    
                    var isColor = false;
                    effectVar.TryGetBoolAnnotationByName("color", ref isColor);
                    if (isColor)
                    {
                        var isPremultipliedColor = false;
                        effectVar.TryGetBoolAnnotationByName("premul", ref isPremultipliedColor);
                        if (isPremultipliedColor)
                        {
                            var col = container
                                .CreateDataSink<Spread<SharpDX.Color4>>(pinDefaultName, Spread<SharpDX.Color4>.SingleItem(new SharpDX.Color4(vec4.X, vec4.Y, vec4.Z, vec4.W)));
                            // Each selected element is premultiplied on upload. The stored spread
                            // keeps its unpremultiplied colors.
                            return (k) => effectVar.TrySetVector4((SharpDX.Vector4)SharpDX.Color4.Premultiply(col.Value[k]));    
                        }
                        else
                        {
                            var col = container
                                .CreateDataSink<Spread<SharpDX.Color4>>(pinDefaultName, Spread<SharpDX.Color4>.SingleItem(new SharpDX.Color4(vec4.X, vec4.Y, vec4.Z, vec4.W)));
                            return (k) => effectVar.TrySetVector4((SharpDX.Vector4)col.Value[k]);
                        }
                    }
                    else
                    {
                        // The default is a one-element spread holding the effect's current vector.
                        var vec4var = container.CreateDataSink<Spread<SharpDX.Vector4>>(pinDefaultName, Spread<SharpDX.Vector4>.SingleItem(vec4));
                        return (k) => effectVar.TrySetVector4(vec4var.Value[k]);
                    }
                    
                }

                case "SamplerState":
                {
                    // The default spread holds one null sampler, so index lookups yield null and
                    // the effect receives IntPtr.Zero until samplers are connected.
                    var smpPin = container.CreateDataSink<Spread<SharpDX.Direct3D11.SamplerState>>(pinDefaultName, Spread<SharpDX.Direct3D11.SamplerState>.SingleItem(null));
                    return (k) => effectVar.TrySetSampler(smpPin.Value[k]?.NativePointer ?? IntPtr.Zero);
                }        
                case "Texture1D":
                case "Texture1DArray":
                {
                    // SingleItemDefault seeds the spread from the element type's default instead
                    // of from a supplied value.
                    var tex1Var = container.CreateDataSink<Spread<Texture1dReadView>>(pinDefaultName, Spread<Texture1dReadView>.SingleItemDefault());
                    return (k) => effectVar.TrySetShaderResource(tex1Var.Value[k]?.View.NativePointer ?? IntPtr.Zero);
                }
                case "Texture2D":
                {
                    // Only plain Texture2D gets the white texture as its default element. Arrays
                    // and cubes are split into their own case below with SingleItemDefault, unlike
                    // the single-value builder, which treats all three alike.
                    var tex2Var = container
                        .CreateDataSink<Spread<Texture2dReadView>>(pinDefaultName, Spread<Texture2dReadView>.SingleItem(graphicsDevice.DefaultTextures.WhiteTexture));
                    return (k) => effectVar.TrySetShaderResource(tex2Var.Value[k]?.View.NativePointer ?? IntPtr.Zero);
                }
                case "Texture2DArray":
                case "TextureCube":
                {
                    var tex2aVar = container
                        .CreateDataSink<Spread<Texture2dReadView>>(pinDefaultName, Spread<Texture2dReadView>.SingleItemDefault());
                    return (k) => effectVar.TrySetShaderResource(tex2aVar.Value[k]?.View.NativePointer ?? IntPtr.Zero);
                }
                case "Texture3D":
                {
                    var tex3Var = container.CreateDataSink<Spread<Texture3dReadView>>(pinDefaultName, Spread<Texture3dReadView>.SingleItemDefault());
                    return (k) => effectVar.TrySetShaderResource(tex3Var.Value[k]?.View.NativePointer ?? IntPtr.Zero);
                }
                case "StructuredBuffer":
                {
                    var sbPinVar = container.CreateDataSink<Spread<StructuredBufferReadView>>(pinDefaultName, Spread<StructuredBufferReadView>.SingleItemDefault());
                    // Resource closures share one shape: fetch element k, then pass its view's
                    // native pointer, or IntPtr.Zero when that element is null.
                    return (k) => effectVar.TrySetShaderResource(sbPinVar.Value[k]?.View.NativePointer ?? IntPtr.Zero);
                }
                case "ByteAddressBuffer":
                {
                    var rbPin = container.CreateDataSink<Spread<RawBufferReadView>>(pinDefaultName, Spread<RawBufferReadView>.SingleItemDefault());
                    return (k) => effectVar.TrySetShaderResource(rbPin.Value[k]?.View.NativePointer ?? IntPtr.Zero);
                }
            }
            // Unmatched type names yield null here too, so ProcessStandardPinActionsSpread leaves
            // them out of its list.
            return null;
        }
        
        
        
    }
}
