/*
 * Holds three families of compute shader variants for the size-by-age post-integrate step: linear,
 * single curve and curve array. Each family has a selection and a non-selection version. SizeByAge
 * chooses between the families based on its curve texture, and Dispose releases all three arrays.
 */
namespace SeldaVik.Graphics.Direct3D11.Particles
{
    using System;
    using SeldaVik.Core;
    using SeldaVik.Core.Graphics;
    using SharpDX;
    using SharpDX.Direct3D11;
    using Buffer = SharpDX.Direct3D11.Buffer;

    [ShaderCollection("Particles : size by age", SchaderCollectionStorage.PreferIsolated)]
    public class SizeByAgeShaders : IDisposable
    {
        [ShaderDescriptor("/fx/particles/behaviours/postintegrate/_size/SizeByAge.fx", "CS", ShaderByteCodeType.ComputeShader)]
        [ShaderBoolMacro("PARTICLE_USE_SELECTION")]
        private ComputeShaderResource[] cs;

        /// <summary>
        /// Same effect file as cs, but built from the CS_Curve and CS_CurveArray entry points. Each
        /// entry point gets its own pair of selection variants.
        /// </summary>
        [ShaderDescriptor("/fx/particles/behaviours/postintegrate/_size/SizeByAge.fx", "CS_Curve", ShaderByteCodeType.ComputeShader)]
        [ShaderBoolMacro("PARTICLE_USE_SELECTION")]
        private ComputeShaderResource[] cs_curve;

        [ShaderDescriptor("/fx/particles/behaviours/postintegrate/_size/SizeByAge.fx", "CS_CurveArray", ShaderByteCodeType.ComputeShader)]
        [ShaderBoolMacro("PARTICLE_USE_SELECTION")]
        private ComputeShaderResource[] cs_curveArray;

        /// <summary>
        /// All three getters share one rule: false picks index 0 and true picks index 1 in their
        /// own array.
        /// </summary>
        public ComputeShaderResource GetLinearShader(bool useSelection)
        {
            return this.cs[useSelection ? 1 : 0];
        }

        public ComputeShaderResource GetCurveShader(bool useSelection)
        {
            return this.cs_curve[useSelection ? 1 : 0];
        }

        public ComputeShaderResource GetCurveArrayShader(bool useSelection)
        {
            return this.cs_curveArray[useSelection ? 1 : 0];
        }

        #region Implementation of IDisposable

        /// <summary>
        /// All three arrays are released. A new family added here needs its own SafeDisposeAll
        /// call.
        /// </summary>
        public void Dispose()
        {
            this.cs.SafeDisposeAll();
            this.cs_curve.SafeDisposeAll();
            this.cs_curveArray.SafeDisposeAll();
        }

        #endregion
    }
}
