/*
 * Holds every compiled variant of the collision data selector shader in two flat arrays and turns
 * the test settings into an array index.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    [ShaderCollection("Particles : collision detector", SchaderCollectionStorage.PreferIsolated)]
    public class CollisionDataSelectorShaders : IDisposable
    {
        /// <summary>
        /// The numeric values are used as index parts, so they must stay 0, 1 and 2 in the order
        /// the HAS_COLLIDED_TEST range is built.
        /// </summary>
        public enum HasCollidedTest
        {
            Ignore = 0,
            Yes = 1,
            No = 2,
        }

        /// <summary>
        /// Values 0 to 3 line up with the OPERATOR strings ==, !=, &gt; and &lt; declared on
        /// cs_CountTest.
        /// </summary>
        public enum CollisionCountCompare
        {
            Equals = 0,
            NotEqual = 1,
            GreaterThan = 2,
            LowerThan = 3,
        }

        /// <summary>
        /// Must equal the number of OPERATOR strings, because it sets the stride of one
        /// HAS_COLLIDED_TEST block in cs_CountTest.
        /// </summary>
        const int CollisionCoutCompareLength = 4;

        [ShaderDescriptor("/fx/particles/selectors//CollisionDataSelectors.fx", "CS", ShaderByteCodeType.ComputeShader)]
        [ShaderEnumMacroRange("HAS_COLLIDED_TEST", typeof(HasCollidedTest))]
        [ShaderBoolMacro("PARTICLE_USE_SELECTION", ShaderBoolMacro.Mode.ZeroOne)]
        ComputeShaderResource[] cs_noCountTest;

        [ShaderDescriptor("/fx/particles/selectors//CollisionDataSelectors.fx", "CS", ShaderByteCodeType.ComputeShader)]
        [ShaderEnumMacroRange("HAS_COLLIDED_TEST", typeof(HasCollidedTest))]
        [ShaderMacro("COLLISION_COUNT_TEST", "1")]
        [ShaderStringRange("OPERATOR", new string[] { "==", "!=", ">", "<" })]
        [ShaderBoolMacro("PARTICLE_USE_SELECTION", ShaderBoolMacro.Mode.ZeroOne)]
        ComputeShaderResource[] cs_CountTest;
            
        public ComputeShaderResource GetShaderWithoutCount(bool useSelection, HasCollidedTest collidedTest)
        {
            // Each test value owns two adjacent entries. For example, No (2) with selection gives
            // 2 * 2 + 1 = 5, the last index of the six.
            int index = (int)collidedTest * 2;

            // This adds 1 for the selection variant.
            if (useSelection) index += 1;

            return cs_noCountTest[index];
        }

        public ComputeShaderResource GetShaderWithCount(bool useSelection, HasCollidedTest collidedTest, CollisionCountCompare countCompare )
        {
            int index = 0;

            // The layout is test, then operator, then selection. For example, Yes (1) and
            // LowerThan (3) with selection give 1 * 4 * 2 + 3 * 2 + 1 = 15, and the largest index
            // is 23.
            index += ((int)collidedTest) * CollisionCoutCompareLength * 2;
            index += ((int)countCompare) * 2;

            if (useSelection) index += 1;

            return cs_CountTest[index];
        }

        public void Dispose()
        {
            cs_noCountTest.SafeDisposeAll();
            cs_CountTest.SafeDisposeAll();
        }
    }
}
