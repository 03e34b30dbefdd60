/*
 * Looks up compute-shader permutations for the colour-density particle pass. ColorDensity.Apply
 * asks for Rgba when the density texture format is R32G32B32A32_Float or R16G16B16A16_Float, and
 * for Alpha for every other format.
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
    [ShaderCollection("Particles : color density", SchaderCollectionStorage.PreferIsolated)]
    public class ColorDensityShaders : IDisposable
    {
        #region - Shader -
        [ShaderDescriptor("/fx/particles/behaviours/postintegrate//ColorDensity.fx", "CS", ShaderByteCodeType.ComputeShader)]
        [ShaderEnumMacroRange("COLOR_WRITE_MODE", typeof(ColorWriteMode))]
        [ShaderBoolMacro("PARTICLE_USE_SELECTION", ShaderBoolMacro.Mode.ZeroOne)]
        private ComputeShaderResource[] cs;

        /// <summary>
        /// The index is the write mode times two, plus one when selection is used, so Rgba with
        /// selection reads index 3.
        /// </summary>
        public ComputeShaderResource GetShader(ColorWriteMode write_mode, bool useSelection)
        {
            int index = ((int)write_mode) * 2;
            if (useSelection)
            {
                index += 1;
            }
            return cs[index];
        }

        #endregion


        #region - Clean Up -

        public void Dispose()
        {
            Utilities.SafeDisposeAll(cs);
        }

        #endregion
        #region - Enums -

        /// <summary>
        /// Writes colour to certain components.
        /// </summary>
        public enum ColorWriteMode
        {
            /// <summary>
            /// Writes the alpha value to the alpha component.
            /// </summary>
            Alpha,

            /// <summary>
            /// Writes the RGBA values to the color components.
            /// </summary>
            Rgba,
        }

        #endregion
    }
}
