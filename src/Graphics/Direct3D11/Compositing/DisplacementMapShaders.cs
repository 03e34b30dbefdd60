/*
 * Chooses one of four displacement-map pixel shaders, raw or blended and with or without mask, and
 * pairs it with the shared full-screen-triangle vertex shader. Each array comes from a different
 * entry point of the same effect file and is declared over the USE_MASK bool macro. The triangle
 * shaders are borrowed from the factory in the constructor and released in Dispose, which also
 * disposes every pixel shader.
 */
namespace SeldaVik.Graphics.Direct3D11.Compositing
{
    using SeldaVik.Core;
    using SeldaVik.Core.Graphics;
    using System;
    using System.Runtime.InteropServices;

    [ComVisible(false)]
    [ShaderCollection("Displacement map", SchaderCollectionStorage.PreferIsolated)]
    public sealed class DisplacementMapShaders : IDisposable
    {
        private const string baseEffectPath = @"/fx/compositing/effects/";
        private Direct3D11GraphicsDevice graphicsDevice;
        private FullScreenTriangleShaders triShaders;

        [ShaderDescriptor(baseEffectPath + @"/DisplacementMap.fx", "PS_Raw", ShaderByteCodeType.PixelShader)]
        [ShaderBoolMacro("USE_MASK", ShaderBoolMacro.Mode.ZeroOne)]
        private PixelShaderResource[] psRaw;

        [ShaderDescriptor(baseEffectPath + @"/DisplacementMap.fx", "PS_Blend", ShaderByteCodeType.PixelShader)]
        [ShaderBoolMacro("USE_MASK", ShaderBoolMacro.Mode.ZeroOne)]
        private PixelShaderResource[] psBlend;

        public PipelineState GetPipelineState(bool applyBlend, bool useMask)
        {
            // applyBlend picks the array and useMask picks the slot, false giving 0 and true
            // giving 1, so each array needs at least two entries.
            var ps = (!applyBlend ? this.psRaw : this.psBlend);

            int index = 0;
            if (useMask)
            {
                ++index;
            }

            return PipelineState.VSPS(this.triShaders.VS_FullScreenTriangle_Position_UV, ps[index]);
        }

        public DisplacementMapShaders(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            this.triShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FullScreenTriangleShaders>(SchaderCollectionStorage.Default);
        }

        public void Dispose()
        {
            this.graphicsDevice.ShaderCollectionFactory.Release(this.triShaders);
            this.psRaw.SafeDisposeAll();
            this.psBlend.SafeDisposeAll();
        }
    }
}
