/*
 * Gathers the pixel shaders for a two-dimensional fluid solver from a single effect file and pairs
 * each one with a shared full-screen-triangle vertex shader. The constructor borrows that vertex
 * shader from a FullScreenTriangleShaders collection created through the device's factory. Every
 * public method then builds a PipelineState from that vertex shader and one pixel shader. Dispose
 * hands the borrowed collection back to the factory and disposes the seven pixel shaders.
 */
using System;
using System.Runtime.InteropServices;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
namespace SeldaVik.Graphics.Direct3D11.Algorithms
{
    [ComVisible(false)]
    [ShaderCollection("Fluid solver 2d", SchaderCollectionStorage.PreferShared)]
    public class Fluid2dShaders : IDisposable
    {
        /// <summary>
        /// Kept so Dispose can reach the same factory that created triShaders.
        /// </summary>
        private Direct3D11GraphicsDevice graphicsDevice;
        private FullScreenTriangleShaders triShaders;
        /// <summary>
        /// Taken from triShaders rather than owned, so Dispose does not dispose it; it goes back
        /// with the collection.
        /// </summary>
        private VertexShaderResource fulltri;

        [ShaderDescriptor("/fx/algorithms//fluids/Fluid2d.fx", "PS_Advect", ShaderByteCodeType.PixelShader)]
        private PixelShaderResource advect;

        [ShaderDescriptor("/fx/algorithms//fluids/Fluid2d.fx", "PS_Buoyancy", ShaderByteCodeType.PixelShader)]
        private PixelShaderResource buoyancy;

        [ShaderDescriptor("/fx/algorithms//fluids/Fluid2d.fx", "PS_SubtractGradient", ShaderByteCodeType.PixelShader)]
        private PixelShaderResource gradient;

        [ShaderDescriptor("/fx/algorithms//fluids/Fluid2d.fx", "PS_Jacobi", ShaderByteCodeType.PixelShader)]
        private PixelShaderResource jacobi;

        [ShaderDescriptor("/fx/algorithms//fluids/Fluid2d.fx", "PS_Divergence", ShaderByteCodeType.PixelShader)]
        private PixelShaderResource divergrence;

        [ShaderDescriptor("/fx/algorithms//fluids/Fluid2d.fx", "PS_Emit_SOA", ShaderByteCodeType.PixelShader)]
        private PixelShaderResource emitsoa;

        [ShaderDescriptor("/fx/algorithms//fluids/Fluid2d.fx", "PS_Emit_Packed", ShaderByteCodeType.PixelShader)]
        private PixelShaderResource emitpacked;

        /// <summary>
        /// A new PipelineState is built on each call. The vertex stage is the same for every pass,
        /// so only the pixel shader decides what the pass computes.
        /// </summary>
        public PipelineState Advect()
        {
            return PipelineState.VSPS(fulltri, advect);
        }

        public PipelineState Buoyancy()
        {
            return PipelineState.VSPS(fulltri, buoyancy);
        }

        public PipelineState SubtractGradient()
        {
            return PipelineState.VSPS(fulltri, gradient);
        }

        public PipelineState Jacobi()
        {
            return PipelineState.VSPS(fulltri, jacobi);
        }

        public PipelineState Divergence()
        {
            return PipelineState.VSPS(fulltri, divergrence);
        }

        public PipelineState EmitSOA()
        {
            return PipelineState.VSPS(fulltri, emitsoa);
        }

        public PipelineState EmitPacked()
        {
            return PipelineState.VSPS(fulltri, emitpacked);
        }

        public Fluid2dShaders(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            this.triShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FullScreenTriangleShaders>();
            this.fulltri = triShaders.VS_FullScreenTriangle_Position_UV;
        }
        public void Dispose()
        {
            // The collection is released through the factory rather than disposed, matching how
            // the constructor obtained it.
            this.graphicsDevice.ShaderCollectionFactory.Release(triShaders);
            Utilities.SafeDispose(ref advect);
            Utilities.SafeDispose(ref buoyancy);
            Utilities.SafeDispose(ref gradient);
            Utilities.SafeDispose(ref jacobi);
            Utilities.SafeDispose(ref divergrence);
            Utilities.SafeDispose(ref emitsoa);
            Utilities.SafeDispose(ref emitpacked);
        }

    }
}
