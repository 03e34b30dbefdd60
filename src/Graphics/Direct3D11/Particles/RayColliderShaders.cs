using System;
using SeldaVik.Core.Graphics;
using SharpDX;
using SharpDX.Direct3D11;

// ReSharper disable InconsistentNaming

// ReSharper disable once CheckNamespace
namespace SeldaVik.Graphics.Direct3D11.Particles
{
    /// <summary>
    ///     Shaders used for ray collision with simulated models (ex.: physX).
    /// </summary>
    /// <remarks>
    ///     Shader file names must not be changed as they are linked with the shader compiler system
    /// </remarks>
    [ShaderCollection("Particles : ray cast collider", SchaderCollectionStorage.PreferIsolated)]
    public class RayColliderShaders : IDisposable
    {
        #region fields

        /// <summary>
        /// The double slash in each path is kept as written, since the path is the key the shader
        /// compiler system matches on.
        /// </summary>
        [ShaderDescriptor("/fx/particles/colliders//SphereCollider.fx", "CS", ShaderByteCodeType.ComputeShader)]
        private ComputeShaderResource sphere;
        [ShaderDescriptor("/fx/particles/colliders//PlaneCollider.fx", "CS", ShaderByteCodeType.ComputeShader)]
        private ComputeShaderResource plane;
        [ShaderDescriptor("/fx/particles/colliders//BoxCollider.fx", "CS", ShaderByteCodeType.ComputeShader)]
        private ComputeShaderResource box;

        #endregion

        #region methods

        #region public Methods

        /// <summary>
        ///     Gets the sphere collider <see cref="ComputeShaderResource" />
        ///     <remarks>Do not dispose the shader</remarks>
        /// </summary>
        /// <returns>The shader <see cref="ComputeShaderResource" />.</returns>
        public ComputeShaderResource Sphere()
        {
            return sphere;
        }

        /// <summary>
        ///     Gets the plane collider <see cref="ComputeShaderResource" />
        ///     <remarks>Do not dispose the shader</remarks>
        /// </summary>
        /// <returns>The shader <see cref="ComputeShaderResource" />.</returns>
        public ComputeShaderResource Plane()
        {
            return plane;
        }

        /// <summary>
        /// Returns the shared box collider shader; like the others, callers must not dispose it
        /// because this collection owns it.
        /// </summary>
        public ComputeShaderResource Box()
        {
            return box;
        }

        #endregion

        #region Disposase

        /// <summary>
        ///     Disposes to shaders.
        /// </summary>
        public void Dispose()
        {
            // SafeDispose takes the field by ref so it can clear it, which lets Dispose run more
            // than once.
            SeldaVik.Core.Utilities.SafeDispose(ref sphere);
            SeldaVik.Core.Utilities.SafeDispose(ref plane);
            SeldaVik.Core.Utilities.SafeDispose(ref box);
        }

        #endregion

        #endregion
    }
}
