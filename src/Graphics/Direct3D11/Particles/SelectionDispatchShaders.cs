/*
 * Holds one compute shader from SelectionDispatchBuilder.fx, with no macro variants, and exposes
 * it through BuildDispatchAguments. Dispose disposes that shader.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    [ShaderCollection("Particles : build selection dispatchers", SchaderCollectionStorage.PreferIsolated)]
    public class SelectionDispatchShaders : IDisposable
    {
        /// <summary>
        /// A single resource rather than an array, because no macro attributes produce variants.
        /// </summary>
        [ShaderDescriptor("/fx/particles/selectors//SelectionDispatchBuilder.fx", "CS", ShaderByteCodeType.ComputeShader)]
        ComputeShaderResource cs_builddispatchArgs;

        public ComputeShaderResource BuildDispatchAguments
        {
            get { return cs_builddispatchArgs; }
        }

        public void Dispose()
        {
            Utilities.SafeDispose(ref cs_builddispatchArgs);
        }
    }
}
