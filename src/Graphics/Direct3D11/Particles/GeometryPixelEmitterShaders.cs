/*
 * Builds a vertex-plus-pixel pipeline state for the geometry pixel emitter rather than a compute
 * shader. GetEmitter picks the vertex shader by fetchTexture alone. It picks one of three
 * pixel-shader arrays by how particle color is sourced and indexes that array with writeNormals,
 * emitterID and initial. Both shaders are combined through PipelineState.VSPS, and the chosen
 * vertex shader's binding context is returned through the out parameter alongside the state.
 */
namespace SeldaVik.Graphics.Direct3D11.Particles
{
    using System;
    using SeldaVik.Core;
    using SeldaVik.Core.Graphics;

    [ShaderCollection("Particles : geometry pixel emitter", SchaderCollectionStorage.PreferIsolated)]
    public class GeometryPixelEmitterShaders : IDisposable
    {
        /// <summary>
        /// Two entries: index 0 is without texture coordinates and index 1 is with them. Each entry
        /// pairs a vertex shader with its binding context.
        /// </summary>
        [ShaderDescriptor("/fx/particles/emitters//GeometryPixelEmitter.fx", "VS", ShaderByteCodeType.VertexShader)]
        [ShaderBoolMacro("MODEL_HAS_TEXCOORD", ShaderBoolMacro.Mode.ZeroOne)]
        VertexShaderWithBindingContext[] vertexFetch;

        /// <summary>
        /// All three pixel arrays carry the same three bool macros in the same order. One
        /// pixelIndex from 0 to 7 therefore serves whichever array is chosen.
        /// </summary>
        [ShaderDescriptor("/fx/particles/emitters//GeometryPixelEmitter.fx", "PS", ShaderByteCodeType.PixelShader)]
        [ShaderMacro("MODEL_HAS_TEXCOORD", "0")]
        [ShaderMacro("PARTICLE_ENABLE_COLOR", "0")]
        [ShaderBoolMacro("PARTICLE_ENABLE_NORMALS", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("PARTICLE_ENABLE_EMITTERID", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("PARTICLE_ENABLE_INITIALPOSITION", ShaderBoolMacro.Mode.ZeroOne)]
        PixelShaderResource[] noColor;

        [ShaderDescriptor("/fx/particles/emitters//GeometryPixelEmitter.fx", "PS", ShaderByteCodeType.PixelShader)]
        [ShaderMacro("MODEL_HAS_TEXCOORD", "0")]
        [ShaderMacro("PARTICLE_ENABLE_COLOR", "1")]
        [ShaderBoolMacro("PARTICLE_ENABLE_NORMALS", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("PARTICLE_ENABLE_EMITTERID", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("PARTICLE_ENABLE_INITIALPOSITION", ShaderBoolMacro.Mode.ZeroOne)]
        PixelShaderResource[] constantColor;

        [ShaderDescriptor("/fx/particles/emitters//GeometryPixelEmitter.fx", "PS", ShaderByteCodeType.PixelShader)]
        [ShaderMacro("MODEL_HAS_TEXCOORD", "1")]
        [ShaderMacro("PARTICLE_ENABLE_COLOR", "1")]
        [ShaderBoolMacro("PARTICLE_ENABLE_NORMALS", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("PARTICLE_ENABLE_EMITTERID", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("PARTICLE_ENABLE_INITIALPOSITION", ShaderBoolMacro.Mode.ZeroOne)]
        PixelShaderResource[] textureColor;

        public PipelineState GetEmitter(
            bool initial,
            bool color,
            bool readnormals, bool writeNormals,
            bool fetchTexture, bool emitterID, out GeometryBindingContext bindingContext)
        {
            // Example: writeNormals and initial set give 4 + 1 = 5.
            var pixelIndex = 0
                            + (writeNormals ? 4 : 0)
                            + (emitterID ? 2 : 0)
                            + (initial ? 1 : 0);

            // The vertex shader varies only by texture coordinates, so fetchTexture maps directly
            // to index 0 or 1.
            var vsindex = fetchTexture ? 1 : 0;

            var VS = this.vertexFetch[vsindex];
            var PSArray = noColor;

            // fetchTexture takes precedence over color, so a texture fetch always selects
            // textureColor, even when color is clear.
            if (fetchTexture)
                PSArray = textureColor;
            else if (color)
                PSArray = constantColor;
            
            // The binding context belongs to the chosen vertex variant, so it switches with
            // fetchTexture.
            bindingContext = VS.BindingContext;

            return PipelineState.VSPS(
                VS.VertexShader,
                PSArray[pixelIndex]);
        }

        public void Dispose()
        {
            Utilities.SafeDisposeAll(this.vertexFetch);
            Utilities.SafeDisposeAll(this.noColor);
            Utilities.SafeDisposeAll(this.constantColor);
            Utilities.SafeDisposeAll(this.textureColor);
        }
    }
}
