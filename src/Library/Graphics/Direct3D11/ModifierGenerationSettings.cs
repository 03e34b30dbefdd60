#region usings
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.GpuGeometry;
using SeldaVik.Runtime.Attributes;

#endregion usings

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [FunctionLibrary("Generation Settings")]
    public static class ModifierGenerationSettings
    {      
        /// <summary>
        /// Generates a settings struct
        /// </summary>
        /// <param name="FixedGeneration">just use the fixed code</param>
        /// <param name="failOnZeroAmount">This parameter is featured on the TransformVerticesModifier.</param>
        /// <param name="fixedGenerationPass"> is the fixed value for generation offset if string pass or allowed to fail</param>
        /// <param name="fixedGenerationFail">is the fixed value for generation offset if allowed to fail</param>
        /// <param name="GenerationOffsetPass">is the increment for generation offset if string pass or allowed to fail</param>
        /// <param name="GenerationOffsetFail"> is the increment for generation offset if allowed to fail </param>
        /// <returns>combine parameters in the settings</returns>
        [Metadata("flt.library.graphics.direct3d11.modifiers.generationSettings", "GenerationSettings", "Direct3D11", SubCategory = "Geometry", Author = "daldetro", Help = "")]
        [Operator(false)]
        public static GeometryModifierContext.ModifierSettings Set(
            bool FixedGeneration,      
            [Default(true)] bool failOnZeroAmount,
            int fixedGenerationPass,
            int fixedGenerationFail,
            int GenerationOffsetPass,
            int GenerationOffsetFail
           
            )
        {
            return new GeometryModifierContext.ModifierSettings
            {

                FixedDisplacementStrength = SharpDX.Vector3.One,
                FixedGeneration = FixedGeneration == true ? 1 : 0,
                FailOnZeroAmount = failOnZeroAmount == true ? 1 : 0,                
                FixedGenerationFail = fixedGenerationFail,
                FixedGenerationPass = fixedGenerationPass,
                GenerationOffsetFail = GenerationOffsetFail,
                GenerationOffsetPass = GenerationOffsetPass
                
            };
        }
    }
}
