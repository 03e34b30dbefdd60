using SeldaVik.Core.D3DCompiler;
using SharpDX;
using SharpDX.Direct3D11;


namespace SeldaVik.Graphics.Direct3D11.Flex
{
}
