/*
 * Two shader collections for spring forces, each with arrays built over the STRAND_RESOLUTION
 * values 4, 8, 12, 16, 32 and 64. SpringShaders, from Springs.fx, has a plain set, a
 * rest-length-from-initial set and a selection set, and returns ComputeShaderResource.
 * SpringSharedMemoryShaders, from SpringsSharedMemory.fx, has a plain set and a selection set, and
 * returns raw SharpDX compute shaders. In both, the position of a Resolutions value picks the
 * array entry.
 */
using SeldaVik.Core.Graphics;
using SeldaVik.Core;
using System;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    #region System

    [ShaderCollection("Particles : springs", SchaderCollectionStorage.PreferIsolated)]
    public class SpringShaders : IDisposable
    {
        /// <summary>
        /// The order must match the STRAND_RESOLUTION strings, because GetShader casts the value to
        /// an index: Four is 0 for "4", and SixtyFour is 5 for "64".
        /// </summary>
        public enum Resolutions
        {
            Four,
            Eight,
            Twelve,
            Sixteen,
            ThirtyTwo,
            SixtyFour
        }

        /// <summary>
        /// The plain set, used when neither selection nor initial rest length is asked for.
        /// </summary>
        [ShaderDescriptor("/fx/particles/behaviours/force//Springs.fx", "CS", ShaderByteCodeType.ComputeShader)]
        [ShaderStringRange("STRAND_RESOLUTION", new[] { "4", "8", "12", "16", "32", "64" })]
        private ComputeShaderResource[] cs;

        /// <summary>
        /// Same source and range, plus USE_INITIAL_AS_REST_LENGTH set to 1. GetShader reaches this
        /// set only when useSelection is false.
        /// </summary>
        [ShaderDescriptor("/fx/particles/behaviours/force//Springs.fx", "CS", ShaderByteCodeType.ComputeShader)]
        [ShaderStringRange("STRAND_RESOLUTION", new[] { "4", "8", "12", "16", "32", "64" })]
        [ShaderMacro("USE_INITIAL_AS_REST_LENGTH", "1")]
        private ComputeShaderResource[] cs_initial;

        /// <summary>
        /// The selection set. It does not define USE_INITIAL_AS_REST_LENGTH.
        /// </summary>
        [ShaderDescriptor("/fx/particles/behaviours/force//Springs.fx", "CS", ShaderByteCodeType.ComputeShader)]
        [ShaderStringRange("STRAND_RESOLUTION", new[] { "4", "8", "12", "16", "32", "64" })]
        [ShaderMacro("PARTICLE_USE_SELECTION", "1")]
        private ComputeShaderResource[] cs_selection;

        /// <summary>
        /// Selection is checked first, so with both flags true the selection shader is still
        /// returned. For example, (Sixteen, false, true) gives cs_initial[3], and (Sixteen, true,
        /// true) gives cs_selection[3].
        /// </summary>
        public ComputeShaderResource GetShader(Resolutions resolution, bool useSelection, bool useInitialAsRest)
        {
            if (useSelection)
            {
                return cs_selection[(int)resolution];
            }
            else if (useInitialAsRest)
            {
                return cs_initial[(int)resolution];
            }
            else
            {
                return cs[(int)resolution];
            }
        }

        public void Dispose()
        {
            // Releases all three arrays.
            Utilities.SafeDisposeAll(cs);
            Utilities.SafeDisposeAll(cs_initial);
            Utilities.SafeDisposeAll(cs_selection);
        }
    }

    #endregion

    #region Shared memory

    [ShaderCollection("Particles : springs force", SchaderCollectionStorage.PreferIsolated)]
    public class SpringSharedMemoryShaders : IDisposable
    {
        /// <summary>
        /// Mirrors SpringShaders.Resolutions but is a separate type, so values must be converted
        /// between the two.
        /// </summary>
        public enum Resolutions
        {
            Four,
            Eight,
            Twelve,
            Sixteen,
            ThirtyTwo,
            SixtyFour
        }

        /// <summary>
        /// Held as bare SharpDX.Direct3D11.ComputeShader objects, unlike the ComputeShaderResource
        /// arrays of SpringShaders.
        /// </summary>
        [ShaderDescriptor("/fx/particles/behaviours/force//SpringsSharedMemory.fx", "CS", ShaderByteCodeType.ComputeShader)]
        [ShaderStringRange("STRAND_RESOLUTION", new[] { "4", "8", "12", "16", "32", "64" })]
        private SharpDX.Direct3D11.ComputeShader[] cs;

        [ShaderDescriptor("/fx/particles/behaviours/force//SpringsSharedMemory.fx", "CS", ShaderByteCodeType.ComputeShader)]
        [ShaderStringRange("STRAND_RESOLUTION", new[] { "4", "8", "12", "16", "32", "64" })]
        [ShaderMacro("PARTICLE_USE_SELECTION", "1")]
        private SharpDX.Direct3D11.ComputeShader[] cs_selection;

        /// <summary>
        /// There is no initial-rest-length set here. ThirtyTwo without selection returns cs[4], and
        /// with selection returns cs_selection[4].
        /// </summary>
        public SharpDX.Direct3D11.ComputeShader GetShader(Resolutions resolution, bool useSelection)
        {
            if (useSelection)
            {
                return cs_selection[(int)resolution];
            }
            else
            {
                return cs[(int)resolution];
            }
        }

        public void Dispose()
        {
            // Both arrays go through Utilities.SafeDisposeAll.
            Utilities.SafeDisposeAll(cs);
            Utilities.SafeDisposeAll(cs_selection);
        }
    }

    #endregion
}
