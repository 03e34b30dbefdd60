/*
 * Holds the compute shaders of the integration step: force clearing, force application, collision
 * buffer reset, and integration with or without colliders. Fields declared as arrays carry
 * ShaderBoolMacro attributes, and the selector methods turn boolean flags into an index into them.
 * Dispose releases the single shaders and every array entry.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
  [ShaderCollection("Particles : integrator", SchaderCollectionStorage.PreferIsolated)]
  public class IntegratorShaders : IDisposable
  {
    [ShaderDescriptor("/fx/particles//ParticleSystemMain.fx", "CS_ClearForces", ShaderByteCodeType.ComputeShader)]
    ComputeShaderResource clearForces;

    [ShaderDescriptor("/fx/particles//ParticleSystemMain.fx", "CS_ApplyForces", ShaderByteCodeType.ComputeShader)]
    [ShaderBoolMacro("PARTICLE_ENABLE_MASS",ShaderBoolMacro.Mode.ZeroOne)]
    ComputeShaderResource[] applyForces;

    [ShaderDescriptor("/fx/particles//ParticleSystemMain.fx", "CS_ResetCollisionBuffer", ShaderByteCodeType.ComputeShader)]
    ComputeShaderResource resetCollisionBuffer;

    [ShaderDescriptor("/fx/particles//ParticleSystemMain.fx", "CS_Integrate", ShaderByteCodeType.ComputeShader)]
    [ShaderBoolMacro("PARTICLE_ENABLE_AGE", ShaderBoolMacro.Mode.ZeroOne)]
    [ShaderBoolMacro("PARTICLE_ENABLE_MASS", ShaderBoolMacro.Mode.ZeroOne)]
    ComputeShaderResource[] integrate;

    [ShaderDescriptor("/fx/particles//ParticleSystemMain.fx", "CS_Integrate_Collider", ShaderByteCodeType.ComputeShader)]
    [ShaderBoolMacro("PARTICLE_ENABLE_COLLISIONDATA", ShaderBoolMacro.Mode.ZeroOne)]
    [ShaderBoolMacro("PARTICLE_ENABLE_AGE", ShaderBoolMacro.Mode.ZeroOne)]
    ComputeShaderResource[] integrateCollider;

    public void Dispose()
    {
      Utilities.SafeDispose(ref this.clearForces);
      Utilities.SafeDisposeAll<ComputeShaderResource>(this.applyForces);
      Utilities.SafeDispose(ref this.resetCollisionBuffer);
      Utilities.SafeDisposeAll<ComputeShaderResource>(this.integrate);
      Utilities.SafeDisposeAll<ComputeShaderResource>(this.integrateCollider);
    }

    public ComputeShaderResource ClearForces()
    {
      return clearForces;
    }

    /// <summary>
    /// enableMass picks entry 1, otherwise entry 0.
    /// </summary>
    public ComputeShaderResource ApplyForces(bool enableMass)
    {
      var index = enableMass ? 1 : 0;
      return applyForces[index];
    }

    public ComputeShaderResource ResetCollisionBuffer()
    {
      return resetCollisionBuffer;
    }

    /// <summary>
    /// Builds a two-bit index with age as the high bit and mass as the low bit, in the same order
    /// as the macros declared on the field. Age on and mass off gives 2; both on gives 3.
    /// </summary>
    public ComputeShaderResource Integrate(bool enableAge, bool enableMass)
    {
      int index = 0;
      if(enableAge)
        index+=2;
      if (enableMass)
        index+=1;

      return integrate[index];
    }

    /// <summary>
    /// Here collision data is the high bit and age the low bit, again following the macro
    /// declaration order, so the argument order differs from the bit order. enableAge true with
    /// enableCollisionData false gives 1.
    /// </summary>
    public ComputeShaderResource IntegrateCollider(bool enableAge, bool enableCollisionData)
    {
      int index = 0;
      if (enableCollisionData)
        index += 2;
      if (enableAge)
        index += 1;

      return integrateCollider[index];
    }
  }
}
