/*
 * Looks up precompiled compute-shader permutations for the colour-by-velocity particle pass.
 * ColorByVelocity.Apply picks GetCurveArrayShader for a curve texture with several array slices,
 * and stores that slice count in its constant buffer. Otherwise it picks GetCurveShader. Both
 * getters map a write mode and a selection flag to one slot of a permutation array. The shader
 * path sits under postintegrate, which matches the PostIntegrate kind that ColorByVelocity
 * reports.
 */
using System;
using SharpDX;
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SharpDX.Direct3D11;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    [ShaderCollection("Particles : color by velocity", SchaderCollectionStorage.PreferIsolated)]
    public class ColorByVelocityShaders : IDisposable
    {
        #region - Curve -
        /// <summary>
        /// Permutations must be laid out with two entries per ColorWriteMode value, selection off
        /// before selection on.
        /// </summary>
        [ShaderDescriptor("/fx/particles/behaviours/postintegrate//ColorByVelocity.fx", "CS_Curve", ShaderByteCodeType.ComputeShader)]
        [ShaderEnumMacroRange("COLOR_WRITE_MODE", typeof(ColorWriteMode))]
        [ShaderBoolMacro("PARTICLE_USE_SELECTION", ShaderBoolMacro.Mode.ZeroOne)]
        private ComputeShaderResource[] cs_curve;

        public ComputeShaderResource GetCurveShader(ColorWriteMode write_mode, bool useSelection)
        {
            // The write mode picks its pair of slots, for example Rgb (value 0) gives base index
            // 0.
            int index = ((int)write_mode) * 2;
            if (useSelection)
            {
                // The selection variant is the odd slot, so Rgb with selection reads index 1 and
                // Rgba with selection reads 3.
                index += 1;
            }
            return cs_curve[index];
        }

        #endregion

        #region - Curve Array -
        /// <summary>
        /// This array has the same layout for the CS_CurveArray entry point. ColorByVelocity uses
        /// it only when the curve texture's ArraySize is greater than 1.
        /// </summary>
        [ShaderDescriptor("/fx/particles/behaviours/postintegrate//ColorByVelocity.fx", "CS_CurveArray", ShaderByteCodeType.ComputeShader)]
        [ShaderEnumMacroRange("COLOR_WRITE_MODE", typeof(ColorWriteMode))]
        [ShaderBoolMacro("PARTICLE_USE_SELECTION", ShaderBoolMacro.Mode.ZeroOne)]
        private ComputeShaderResource[] cs_curveArray;

        public ComputeShaderResource GetCurveArrayShader(ColorWriteMode write_mode, bool useSelection)
        {
            int index = ((int)write_mode) * 2;
            if (useSelection)
            {
                index += 1;
            }
            return cs_curveArray[index];
        }

        #endregion

        #region - Clean Up -

        /// <summary>
        /// ColorByVelocity hands this collection back through ShaderCollectionFactory.Release and
        /// does not call Dispose directly.
        /// </summary>
        public void Dispose()
        {
            Utilities.SafeDisposeAll(cs_curve);
            Utilities.SafeDisposeAll(cs_curveArray);
        }

        #endregion
        #region - Enums -

        /// <summary>
        /// Writes colour to certain components.
        /// </summary>
        public enum ColorWriteMode
        {
            /// <summary>
            /// Writes the RGB values to the color components without modifying the alpha value.
            /// </summary>
            Rgb,

            /// <summary>
            /// Writes the RGBA values to the color components.
            /// </summary>
            Rgba,

            /// <summary>
            /// Writes the alpha value to the alpha component without modifying the RGB values.
            /// </summary>
            Alpha,
        }

        #endregion
    }
}
