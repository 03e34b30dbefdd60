/*
 * Holds the compute shaders that apply a force field read from a 2D or a 3D texture, each stored
 * as an array varied by the PARTICLE_USE_SELECTION macro. Each getter maps the selection flag to
 * an array index and returns that shader, and Dispose disposes every entry of both arrays.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
  [ShaderCollection("Particles : field texture force", SchaderCollectionStorage.PreferIsolated)]
  public class TextureForceFieldShaders : IDisposable
  {
    [ShaderDescriptor("/fx/particles/behaviours/force//FieldTexture2d.fx", "CS", ShaderByteCodeType.ComputeShader)]
    [ShaderBoolMacro("PARTICLE_USE_SELECTION", ShaderBoolMacro.Mode.ZeroOne)]
    ComputeShaderResource[] csTexture2d;

    [ShaderDescriptor("/fx/particles/behaviours/force//FieldTexture3d.fx", "CS", ShaderByteCodeType.ComputeShader)]
    [ShaderBoolMacro("PARTICLE_USE_SELECTION", ShaderBoolMacro.Mode.ZeroOne)]
    ComputeShaderResource[] csTexture3d;

    /// <summary>
    /// useSelection true returns entry 1 and false returns entry 0; the 3D getter follows the same
    /// rule.
    /// </summary>
    public ComputeShaderResource GetShader2d(bool useSelection)
    {
      var i = useSelection ? 1 : 0;
      return csTexture2d[i];
    }

    public ComputeShaderResource GetShader3d(bool useSelection)
    {
      var i = useSelection ? 1 : 0;
      return csTexture3d[i];
    }

    public void Dispose()
    {
      csTexture2d.SafeDisposeAll();
      csTexture3d.SafeDisposeAll();
    }
  }
}
