/*
 * Decides which shader constant buffers and resources are accepted during reflection, hosts a
 * render host built from effect byte code, and reads typed annotations from effect passes and
 * variables. The predicate rejects constant buffers at slots 9 and 10 and read-mode resources at
 * bind points 0 and 32. The host node keeps the byte code it was given and builds its render host
 * with a supplied factory, but only once both byte code and a container are present. The extension
 * methods look an annotation up by name, convert it, and write the ref result only on success.
 */
using System;
using System.Windows;
using SeldaVik.Core;
using SeldaVik.Graph.Interface;
using SharpDX.Direct3D11;

namespace SeldaVik.Graphics.Direct3D11.Effects
{
    public class EffectUnitReflectionPredicate : IShaderReflectionPredicate
    {
        public bool TestConstantBuffer(SeldaVik.Core.D3DCompiler.Reflection.ShaderConstantBuffer constantBuffer)
        {
            // Rejection depends only on the slot number; any other slot, for example 3, falls
            // through to the final return true.
            if (constantBuffer.BindSlot == 9)
                return false;
            if (constantBuffer.BindSlot == 10)
                return false;

            return true;
        }
        public bool TestResource(SeldaVik.Core.D3DCompiler.Reflection.ShaderResource resource)
        {
            // Both conditions must hold, so a resource at bind point 0 in a mode other than Read
            // still passes.
            if (resource.BindPoint == 0 && resource.Mode == SeldaVik.Core.D3DCompiler.Reflection.ShaderResourceMode.Read)
                return false;
            if (resource.BindPoint == 32 && resource.Mode == SeldaVik.Core.D3DCompiler.Reflection.ShaderResourceMode.Read)
                return false;

            return true;
        }
    }

    public class EffectBinaryHostNode : IRootNodeInstance, IDisposable, IBinarySerializable
    {
#pragma warning disable 0169
        /// <summary>
        /// Passed to the factory unchanged each time a render host is built.
        /// </summary>
        readonly Direct3D11GraphicsDevice graphicsDevice;
        IRootNodeContainer container;
        Func<Direct3D11GraphicsDevice, IRootNodeContainer, byte[], IRenderHost> renderHostConstructor;
        IRenderHost renderHost;
        /// <summary>
        /// Stays null until LoadBinaryData receives non-null data; AssignContainer and BinaryData
        /// both depend on it.
        /// </summary>
        byte[] currentByteCode;

        public EffectBinaryHostNode(
            Direct3D11GraphicsDevice graphicsDevice,
            Func<Direct3D11GraphicsDevice, IRootNodeContainer, byte[], IRenderHost> renderHostConstructor)
        {
            this.graphicsDevice = graphicsDevice;
            this.renderHostConstructor = renderHostConstructor;
        }

        /// <summary>
        /// A render host is built here only if byte code was already loaded, so calling
        /// LoadBinaryData before or after AssignContainer both end with a host.
        /// </summary>
        public void AssignContainer(IRootNodeContainer container)
        {
            this.container = container;
            if (currentByteCode != null)
            {
                renderHost = renderHostConstructor(this.graphicsDevice, container, currentByteCode);
            }
        }

        /// <summary>
        /// Does nothing; the render host is created only on load or on container assignment.
        /// </summary>
        public void Evaluate()
        {

        }

        public byte[] BinaryData
        {
            get { return currentByteCode; }
        }

        public void LoadBinaryData(byte[] data)
        {
            // Null data is ignored, so the current byte code and render host stay as they were.
            if (data != null)
            {
                currentByteCode = data;
                // The old host is released before a new one is built; with no container yet,
                // renderHost stays null until AssignContainer runs.
                Utilities.SafeDispose(ref this.renderHost);

                if (container != null)
                {
                    // Construction happens between BeginBulkUpdate and EndBulkUpdate on the
                    // container, so these two calls stay paired around the factory call.
                    container.BeginBulkUpdate();
                    {
                        this.renderHost = renderHostConstructor(this.graphicsDevice, container, currentByteCode);
                    }
                    container.EndBulkUpdate();
                }

            }
        }

        /// <summary>
        /// Releases only the render host; the stored byte code and the container reference are
        /// kept.
        /// </summary>
        public void Dispose()
        {
            Utilities.SafeDispose(ref this.renderHost);
        }
#pragma warning restore 0169
    }

    /// <summary>
    /// Every method follows one pattern and returns true only when the annotation exists and
    /// converts to the requested type.
    /// </summary>
    public static class EffectExtensionMethods
    {
        public static bool TryGetBoolAnnotationByName(this EffectPass effectPass, string name, ref bool result)
        {
            EffectVariable annotationVar;
            bool resultTmp;

            // Because of the short-circuit, the conversion runs only when the lookup succeeds, and
            // on failure result keeps whatever value the caller passed in, which can serve as a
            // default.
            if (effectPass.TryGetAnnotationByName(name, out annotationVar) && annotationVar.TryGetBool(out resultTmp))
            {
                result = resultTmp;
                return true;
            }
            return false;
        }
        public static bool TryGetIntAnnotationByName(this EffectPass effectPass, string name, ref int result)
        {
            EffectVariable annotationVar;
            int resultTmp;

            if (effectPass.TryGetAnnotationByName(name, out annotationVar) && annotationVar.TryGetInt(out resultTmp))
            {
                result = resultTmp;
                return true;
            }
            return false;
        }
        public static bool TryGetStringAnnotationByName(this EffectPass effectVariable, string name, ref string result)
        {
            EffectVariable annotationVar;
            string resultTmp;

            if (effectVariable.TryGetAnnotationByName(name, out annotationVar) && annotationVar.TryGetString(out resultTmp))
            {
                result = resultTmp;
                return true;
            }
            return false;
        }
        public static bool TryGetVector2AnnotationByName(this EffectPass effectVariable, string name, ref SharpDX.Vector2 result)
        {
            EffectVariable annotationVar;
            SharpDX.Vector2 resultTmp;

            if (effectVariable.TryGetAnnotationByName(name, out annotationVar) && annotationVar.TryGetVector2(out resultTmp))
            {
                result = resultTmp;
                return true;
            }
            return false;
        }
        public static bool TryGetVector3AnnotationByName(this EffectPass effectVariable, string name, ref SharpDX.Vector3 result)
        {
            EffectVariable annotationVar;
            SharpDX.Vector3 resultTmp;

            if (effectVariable.TryGetAnnotationByName(name, out annotationVar) && annotationVar.TryGetVector3(out resultTmp))
            {
                result = resultTmp;
                return true;
            }
            return false;
        }

        /// <summary>
        /// The EffectVariable overloads cover only bool, int and string; unlike the EffectPass
        /// overloads there are no Vector2 or Vector3 versions.
        /// </summary>
        public static bool TryGetBoolAnnotationByName(this EffectVariable effectVariable, string name, ref bool result)
        {
            EffectVariable annotationVar;
            bool resultTmp;

            if (effectVariable.TryGetAnnotationByName(name, out annotationVar) && annotationVar.TryGetBool(out resultTmp))
            {
                result = resultTmp;
                return true;
            }
            return false;
        }
        public static bool TryGetIntAnnotationByName(this EffectVariable effectVariable, string name, ref int result)
        {
            EffectVariable annotationVar;
            int resultTmp;

            if (effectVariable.TryGetAnnotationByName(name, out annotationVar) && annotationVar.TryGetInt(out resultTmp))
            {
                result = resultTmp;
                return true;
            }
            return false;
        }
        public static bool TryGetStringAnnotationByName(this EffectVariable effectVariable, string name, ref string result)
        {
            EffectVariable annotationVar;
            string resultTmp;

            if (effectVariable.TryGetAnnotationByName(name, out annotationVar) && annotationVar.TryGetString(out resultTmp))
            {
                result = resultTmp;
                return true;
            }
            return false;
        }
    }
}
