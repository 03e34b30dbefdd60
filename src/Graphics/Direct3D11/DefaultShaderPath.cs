/*
 * Holds two fixed Zio paths, one for base vertex shaders and one for base pixel shaders.
 */
using System.Runtime.InteropServices;
using SeldaVik.Core;

using Zio;


namespace SeldaVik.Graphics.Direct3D11
{
    [ComVisible(false)]
    public static class DefaultShaderPath
    {

        public static readonly UPath BaseVertexShaderPath = new UPath("/fx/base/VS/");
        public static readonly UPath BasePixelShaderPath = new UPath("/fx/base/PS/");
    }

}
