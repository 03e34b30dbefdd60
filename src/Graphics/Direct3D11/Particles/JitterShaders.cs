/*
 * Bundles the two compute shaders that add random jitter to newly emitted particles, one for
 * position and one for size, each from its own file with entry point CS. PositionJitter and
 * SizeJitter each request this collection; the accessors hand out the stored shaders, and Dispose
 * disposes both.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
  [ShaderCollection("Particles : position/size jitter", SchaderCollectionStorage.PreferIsolated)]
  public class JitterShaders : IDisposable
  {
    [ShaderDescriptor("/fx/particles/initializers//PositionJitter.fx", "CS", ShaderByteCodeType.ComputeShader)]
    ComputeShaderResource position_jitter;

    [ShaderDescriptor("/fx/particles/initializers//SizeJitter.fx", "CS", ShaderByteCodeType.ComputeShader)]
    ComputeShaderResource size_jitter;

    public void Dispose()
    {
      Utilities.SafeDispose(ref position_jitter);
      Utilities.SafeDispose(ref size_jitter);
    }

    public ComputeShaderResource ApplyPosition()
    {
      return position_jitter;
    }

    public ComputeShaderResource ApplySize()
    {
      return size_jitter;
    }
  }
}
