/*
 * Groups the four compute shaders that reset per-particle age, color, size and collision data.
 * Each field names its shader file and the entry point CS through a ShaderDescriptor attribute,
 * and the class holds no loading code. The accessors return the fields as they are, and Dispose
 * disposes all four.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
  [ShaderCollection("Particles : default attributes initializers", SchaderCollectionStorage.PreferIsolated)]
  public class InitializerShaders : IDisposable
  {
    [ShaderDescriptor("/fx/particles/initializers//ResetAge.fx", "CS", ShaderByteCodeType.ComputeShader)]
    ComputeShaderResource resetAge;

    [ShaderDescriptor("/fx/particles/initializers//ResetColor.fx", "CS", ShaderByteCodeType.ComputeShader)]
    ComputeShaderResource resetColor;

    [ShaderDescriptor("/fx/particles/initializers//ResetSize.fx", "CS", ShaderByteCodeType.ComputeShader)]
    ComputeShaderResource resetSize;

    [ShaderDescriptor("/fx/particles/initializers//ResetCollisionData.fx", "CS", ShaderByteCodeType.ComputeShader)]
    ComputeShaderResource resetCollisionData;

    public void Dispose()
    {
      Utilities.SafeDispose(ref resetAge);
      Utilities.SafeDispose(ref resetColor);
      Utilities.SafeDispose(ref resetSize);
      Utilities.SafeDispose(ref resetCollisionData);
    }

    /// <summary>
    /// The accessors return the field itself, so the collection keeps ownership: Dispose here
    /// disposes these same objects, and callers should not dispose them again.
    /// </summary>
    public ComputeShaderResource ResetAge()
    {
      return resetAge;
    }

    public ComputeShaderResource ResetColor()
    {
      return resetColor;
    }

    public ComputeShaderResource ResetSize()
    {
      return resetSize;
    }

    public ComputeShaderResource ResetCollisionData()
    {
      return resetCollisionData;
    }
  }
}
