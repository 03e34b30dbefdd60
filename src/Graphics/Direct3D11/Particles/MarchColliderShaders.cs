/*
 * Holds one march-collider compute shader per ColliderKind, built from the COLLIDER_TYPE macro
 * range. Callers fetch a shader by kind, and Dispose releases the whole array.
 */
namespace SeldaVik.Graphics.Direct3D11.Particles
{
    using System;
    using SeldaVik.Core;
    using SeldaVik.Core.Graphics;
    using SharpDX.Direct3D11;

    [ShaderCollection("Particles : march collider", SchaderCollectionStorage.PreferIsolated)]
    public class MarchColliderShaders : IDisposable
    {
        [ShaderDescriptor("/fx/particles/colliders/fx/MarchCollider.fx", "CS", ShaderByteCodeType.ComputeShader)]
        [ShaderEnumMacroRange("COLLIDER_TYPE", typeof(ColliderKind))]
        private ComputeShader[] colliders;

        /// <summary>
        /// The enum's integer value is used directly as the array index. Any kind whose value falls
        /// outside the array throws IndexOutOfRangeException, so enum values and array positions
        /// must line up.
        /// </summary>
        public ComputeShader GetShader(ColliderKind kind)
        {
            return this.colliders[(int)kind];
        }

        #region Implementation of IDisposable

        public void Dispose()
        {
            this.colliders.SafeDisposeAll();
        }

        #endregion
    }
}
