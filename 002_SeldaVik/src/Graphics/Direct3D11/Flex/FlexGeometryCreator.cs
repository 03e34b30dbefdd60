using SeldaVik.Core.D3DCompiler;
using SeldaVik.Core.D3DCompiler.Collections;
using SeldaVik.Core.D3DCompiler.Compiler;
using SharpDX;
using SharpDX.Direct3D11;


namespace SeldaVik.Graphics.Direct3D11.Flex
{
}
