/*
 * Holds two compute shaders and returns them through Radix1 and Radix2. Each field is tagged with
 * an effect file, an entry point and the compute stage. Dispose releases both.
 */
using System;
using System.Runtime.InteropServices;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11.Algorithms
{
    [ComVisible(false)]
    [ShaderCollection("Compute FFT", SchaderCollectionStorage.PreferShared)]
    public class FFTShaders : IDisposable
    {
        /// <summary>
        /// Both fields name the same effect file and differ only in entry point.
        /// </summary>
        [ShaderDescriptor("/fx/algorithms//fft/fft_512x512_sm4.fx", "Radix008A_CS", ShaderByteCodeType.ComputeShader)]
        private ComputeShaderResource cs1;

        [ShaderDescriptor("/fx/algorithms//fft/fft_512x512_sm4.fx", "Radix008A_CS2", ShaderByteCodeType.ComputeShader)]
        private ComputeShaderResource cs2;

        public ComputeShaderResource Radix1()
        {
            return cs1;
        }

        public ComputeShaderResource Radix2()
        {
            return cs2;
        }

        public void Dispose()
        {
            Utilities.SafeDispose(ref cs1);
            Utilities.SafeDispose(ref cs2);
        }
    }
}
