/*
 * Turns an effect's shader variables into reusable setter callbacks, matching each variable on its
 * declared HLSL type name and its semantic string. ProcessLayerContextActions builds callbacks
 * that take only a RenderLayerContext: camera matrices, target sizes, opacity and bound views.
 * ProcessLayerContextObjectActions builds callbacks that also take a LayerRenderObject: world
 * matrix, bounding box, draw index and vertex count. Both scan the variables in index order and
 * drop any variable that no rule matches, so each list can be shorter than VariableCount. Each
 * callback captures its variable and reads the context only when invoked, so the lists can be
 * built once and then run for every layer or object.
 */
using SeldaVik.Graph.Interface;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Graphics.Direct3D11.LayerShaders;
using SharpDX;
using SeldaVik.Core.Maths.Spatial;
using System;
using System.Collections.Generic;

namespace SeldaVik.Graphics.Direct3D11.Effects
{
    public static class LayerActionFactory
    {
        // Process effect parameters to actions
        public static List<Action<RenderLayerContext>> ProcessLayerContextActions(Direct3D11GraphicsDevice graphicsDevice, IRootNodeContainer container, EffectInstance effect)
        {
            var layerContextActions = new List<Action<RenderLayerContext>>();
            // The list keeps variable index order, but holds only the variables that matched a
            // rule.
            for (int i = 0; i < effect.VariableCount; i++)
            {
                // A variable yields at most one action, because the first matching type and
                // semantic branch returns straight away.
                var action = TryGetLayerContextActions(effect.GetVariableByIndex(i));
                if (action != null)
                {
                    layerContextActions.Add(action);
                }
            }
            // When no variable matches, the result is an empty list, not null.
            return layerContextActions;
        }

        // Process effect parameters to actions
        public static List<Action<RenderLayerContext, LayerRenderObject>> ProcessLayerContextObjectActions(Direct3D11GraphicsDevice graphicsDevice, IRootNodeContainer container, EffectInstance effect)
        {
            var layerContextObjectActions = new List<Action<RenderLayerContext, LayerRenderObject>>();
            // The count is read once, before the loop starts.
            var varCount = effect.VariableCount;
            for (int i = 0; i < varCount; i++)
            {
                // Variables that carry per-layer semantics such as VIEW give null here and are
                // skipped, because only per-object semantics are matched.
                var action = TryGetLayerObjectActions(effect.GetVariableByIndex(i));
                if (action != null)
                {
                    layerContextObjectActions.Add(action);
                }
            }
            return layerContextObjectActions;
        }

        /// <summary>
        /// Matching is exact and case-sensitive on both strings. A type with a semantic from a
        /// different branch, such as a float3 VIEW, falls through and returns null.
        /// </summary>
        private static Action<RenderLayerContext> TryGetLayerContextActions(EffectVariable effectVar)
        {
            if (effectVar.TypeName == "float4x4")
            {
                switch (effectVar.Semantic)
                {
                    // The lambda captures effectVar and reads the camera on every call, so later
                    // camera changes show up without rebuilding the action.
                    case "VIEW": return gs => effectVar.TrySetMatrix(gs.Camera.ViewMatrix);
                    case "PROJECTION": return gs => effectVar.TrySetMatrix(gs.Camera.ProjectionMatrix);
                    // SharpDX matrices use the row-vector convention, so view is multiplied before
                    // projection.
                    case "VIEWPROJECTION": return gs => effectVar.TrySetMatrix(gs.Camera.ViewMatrix * gs.Camera.ProjectionMatrix);

                    // Inverses are recomputed on every invocation rather than cached.
                    case "VIEWINVERSE": return gs => effectVar.TrySetMatrix(Matrix.Invert(gs.Camera.ViewMatrix));
                    case "PROJECTIONINVERSE": return gs => effectVar.TrySetMatrix(Matrix.Invert(gs.Camera.ProjectionMatrix));
                    case "VIEWPROJECTIONINVERSE": return gs => effectVar.TrySetMatrix(Matrix.Invert(gs.Camera.ViewMatrix * gs.Camera.ProjectionMatrix));

                    case "VIEWTRANSPOSE": return gs => effectVar.TrySetMatrix(Matrix.Transpose(gs.Camera.ViewMatrix));
                    case "PROJECTIONTRANSPOSE": return gs => effectVar.TrySetMatrix(Matrix.Transpose(gs.Camera.ProjectionMatrix));
                    case "VIEWPROJECTIONTRANSPOSE": return gs => effectVar.TrySetMatrix(Matrix.Transpose(gs.Camera.ViewMatrix * gs.Camera.ProjectionMatrix));

                    // The inverse of a transpose equals the transpose of the inverse, so this
                    // order gives the same matrix as the WORLDINVERSETRANSPOSE case below.
                    case "PROJECTIONINVERSETRANSPOSE": return gs => effectVar.TrySetMatrix(Matrix.Invert(Matrix.Transpose(gs.Camera.ProjectionMatrix)));
                    case "VIEWINVERSETRANSPOSE": return gs => effectVar.TrySetMatrix(Matrix.Invert(Matrix.Transpose(gs.Camera.ViewMatrix)));
                    case "VIEWPROJECTIONINVERSETRANSPOSE": return gs => effectVar.TrySetMatrix(Matrix.Invert(Matrix.Transpose(gs.Camera.ViewMatrix * gs.Camera.ProjectionMatrix)));
                }
            }
            else if (effectVar.TypeName == "float3" && effectVar.Semantic == "CAMERAPOSITION")
            {
                return gs => effectVar.TrySetVector3(gs.Camera.Position);
            }
            else if (effectVar.TypeName == "float2")
            {
                switch (effectVar.Semantic)
                {
                    // With no render view bound, (1,1) is written instead of reading a size.
                    case "TARGETSIZE": return gs => effectVar.TrySetVector2(gs.RenderView == null ? Vector2.One : new Vector2(gs.RenderView.Size.Width, gs.RenderView.Size.Height));
                    case "TEXTURESIZE": return gs => effectVar.TrySetVector2(gs.TextureWriteView == null ? Vector2.One : new Vector2(gs.TextureWriteView.Size.Width, gs.TextureWriteView.Size.Height));
                    // The reciprocal is taken per component; a 1920 by 1080 target gives about
                    // (0.00052, 0.00093). A zero dimension gives float infinity.
                    case "INVTARGETSIZE": return gs => effectVar.TrySetVector2(gs.RenderView == null ? Vector2.One : new Vector2(1.0f / gs.RenderView.Size.Width, 1.0f / gs.RenderView.Size.Height));
                    case "INVTEXTURESIZE": return gs => effectVar.TrySetVector2(gs.TextureWriteView == null ? Vector2.One : new Vector2(1.0f / gs.TextureWriteView.Size.Width, 1.0f / gs.TextureWriteView.Size.Height));
                }
            }
            else if (effectVar.TypeName == "float")
            {
                switch (effectVar.Semantic)
                {
                    case "FIELDOFVIEW": return gS => effectVar.TrySetFloat(gS.Camera.FieldOfView);
                    // Opacity comes from the layer context itself, not from the camera.
                    case "OPACITY": return gS => effectVar.TrySetFloat(gS.Opacity);
                    case "NEARPLANE": return gS => effectVar.TrySetFloat(gS.Camera.NearPlane);
                    case "FARPLANE": return gS => effectVar.TrySetFloat(gS.Camera.FarPlane);
                }
            }
            else if (effectVar.TypeName == "uint" && effectVar.Semantic == "ELEMENTCOUNT")
            {
                // The uint is written through TrySetInt, and 0 stands in when no structured buffer
                // is bound.
                return gs => effectVar.TrySetInt(gs.StructuredBufferWriteView == null ? 0 : gs.StructuredBufferWriteView.ElementCount);
            }
            else if (effectVar.TypeName == "Texture2D")
            {
                // A missing mask or depth view is bound as a null pointer, which clears the slot
                // instead of leaving the previous resource there.
                if (effectVar.Semantic == "OPACITYMASKTEXTURE") return gS => effectVar.TrySetShaderResource(gS.OpacityMask == null ? IntPtr.Zero : gS.OpacityMask.View.NativePointer);
                else if (effectVar.Semantic == "READONLYDEPTHTEXTURE") return gS => effectVar.TrySetShaderResource(gS.DepthReadView == null ? IntPtr.Zero : gS.DepthReadView.View.NativePointer);
            }
            else if (effectVar.TypeName == "RWTexture2D" && effectVar.Semantic == "WRITETEXTURE")
            {
                // Writable textures go through TrySetUnorderedView, not TrySetShaderResource,
                // because RW types need unordered access views.
                return gS => effectVar.TrySetUnorderedView(gS.TextureWriteView == null ? IntPtr.Zero : gS.TextureWriteView.View.NativePointer);
            }
            else if (effectVar.TypeName == "RWTexture3D" && effectVar.Semantic == "WRITEVOLUME")
            {
                return gS => effectVar.TrySetUnorderedView(gS.VolumeWriteView == null ? IntPtr.Zero : gS.VolumeWriteView.View.NativePointer);
            }
            else if (effectVar.TypeName == "RWByteAddressBuffer" && effectVar.Semantic == "WRITEBUFFER")
            {
                return gS => effectVar.TrySetUnorderedView(gS.RawBufferWriteView == null ? IntPtr.Zero : gS.RawBufferWriteView.View.NativePointer);
            }
            else if (effectVar.TypeName == "RWStructuredBuffer")
            {
                // WRITEBUFFER and WRITEBUFFER2 read two separate structured buffer views from the
                // context.
                if (effectVar.Semantic == "WRITEBUFFER") return gS => effectVar.TrySetUnorderedView(gS.StructuredBufferWriteView == null ? IntPtr.Zero : gS.StructuredBufferWriteView.View.NativePointer);
                else if (effectVar.Semantic == "WRITEBUFFER2") return gS => effectVar.TrySetUnorderedView(gS.StructuredBufferWriteView2 == null ? IntPtr.Zero : gS.StructuredBufferWriteView2.View.NativePointer);
            }
            else if (effectVar.TypeName == "AppendStructuredBuffer" && effectVar.Semantic == "WRITEBUFFER")
            {
                // An append buffer with WRITEBUFFER binds the same context view as an
                // RWStructuredBuffer with that semantic.
                return gS => effectVar.TrySetUnorderedView(gS.StructuredBufferWriteView == null ? IntPtr.Zero : gS.StructuredBufferWriteView.View.NativePointer);
            }

            // Null tells the caller to skip this variable.
            return null;
        }

        /// <summary>
        /// Builds the per-object setter for one variable, or returns null when its type and
        /// semantic match no rule.
        /// </summary>
        private static Action<RenderLayerContext, LayerRenderObject> TryGetLayerObjectActions(EffectVariable effectVar)
        {
            // The int and uint branches are identical, so a shader can declare either type for
            // these two semantics.
            if (effectVar.TypeName == "int")
            {
                // The vertex count is read through the layer's graphics context each time the
                // action runs.
                if (effectVar.Semantic == "VERTEXCOUNT") return (layer, obj) => effectVar.TrySetInt(obj.Geometry.ReadVertexCountDebug(layer.GraphicsContext));
                else if (effectVar.Semantic == "DRAWINDEX") return (layer, obj) => effectVar.TrySetInt(obj.Index);
            }
            else if (effectVar.TypeName == "uint")
            {
                if (effectVar.Semantic == "VERTEXCOUNT") return (layer, obj) => effectVar.TrySetInt(obj.Geometry.ReadVertexCountDebug(layer.GraphicsContext));
                else if (effectVar.Semantic == "DRAWINDEX") return (layer, obj) => effectVar.TrySetInt(obj.Index);
            }
            else if (effectVar.TypeName == "float4x4")
            {
                switch (effectVar.Semantic)
                {
                    case "WORLD": return (layer, obj) => effectVar.TrySetMatrix(obj.WorldMatrix);
                    case "WORLDTRANSPOSE": return (layer, obj) => effectVar.TrySetMatrix(Matrix.Transpose(obj.WorldMatrix));
                    // WORLDINVERSETRANSPOSE is the usual matrix for transforming normals when the
                    // world matrix has non-uniform scale.
                    case "WORLDINVERSETRANSPOSE": return (layer, obj) => effectVar.TrySetMatrix(Matrix.Transpose(Matrix.Invert(obj.WorldMatrix)));
                    case "WORLDINVERSE": return (layer, obj) => effectVar.TrySetMatrix(Matrix.Invert(obj.WorldMatrix));
                    // Object and camera terms are combined as world, then view, then projection,
                    // following the row-vector order.
                    case "WORLDVIEW": return (layer, obj) => effectVar.TrySetMatrix(obj.WorldMatrix * layer.Camera.ViewMatrix);
                    case "WORLDVIEWINVERSE": return (layer, obj) => effectVar.TrySetMatrix(Matrix.Invert(obj.WorldMatrix * layer.Camera.ViewMatrix));
                    case "WORLDVIEWPROJECTION": return (layer, obj) => effectVar.TrySetMatrix(obj.WorldMatrix * layer.Camera.ViewMatrix * layer.Camera.ProjectionMatrix);
                }
            }
            else if (effectVar.TypeName == "float3")
            {
                switch (effectVar.Semantic)
                {
                    // BoundingBox is nullable, so a geometry without bounds writes the zero
                    // vector.
                    case "BOUNDINGCENTER": return (layer, obj) => effectVar.TrySetVector3(obj.Geometry.BoundingBox?.Center() ?? Vector3.Zero);
                    case "BOUNDINGMIN": return (layer, obj) => effectVar.TrySetVector3(obj.Geometry.BoundingBox?.Minimum ?? Vector3.Zero);
                    case "BOUNDINGMAX": return (layer, obj) => effectVar.TrySetVector3(obj.Geometry.BoundingBox?.Maximum ?? Vector3.Zero);
                    // The scale is the box extent, max minus min. For min (-1,0,2) and max (3,4,2)
                    // it writes (4,4,0).
                    case "BOUNDINGSCALE": return (layer, obj) => effectVar.TrySetVector3(obj.Geometry.BoundingBox == null ? Vector3.Zero : obj.Geometry.BoundingBox.Value.Maximum - obj.Geometry.BoundingBox.Value.Minimum);
                }
            }
            // Also reached when the type matched but the semantic did not, since the switch
            // statements have no default case.
            return null;
        }
    }
}
