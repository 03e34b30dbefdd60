/*
 * Adds spring forces along particle strands as a force-field pass. The caller fills the public
 * bufferData with strength, rest length, stiffness and damping, and sets StrandCount, Resolution
 * and useInitialAsRestLength. Apply picks a shader from Resolution, the selection flag and the
 * rest-length flag, uploads bufferData to slot 0, attaches the particle count and dispatches
 * StrandCount along X instead of once per particle.
 */
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Maths;
using SharpDX;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
  public class StrandSpringForce : IParticleBehaviour, System.IDisposable
  {
    private Direct3D11GraphicsDevice graphicsDevice;
    private SpringShaders shaders;

    /// <summary>
    /// Public so callers can edit the spring parameters directly; Apply uploads it unchanged on
    /// every call.
    /// </summary>
    public data bufferData;
    private DynamicConstantBuffer cbuffer;
    public int StrandCount;
    public bool useInitialAsRestLength;
    public SpringShaders.Resolutions Resolution;

    public ParticleBehaviourKind Kind
    {
      get { return ParticleBehaviourKind.ForceField; }
    }

    public bool Enabled { get; set; }

    public string Name
    {
      get { return "Strands Springs"; }
    }

    /// <summary>
    /// Reads position and velocity, plus InitialPosition when useInitialAsRestLength is set, and
    /// writes force.
    /// </summary>
    public BindingRequirements? BindingRequirements
    {
      get
      {
        ParticleAttribute readAttributes = ParticleAttribute.Position | ParticleAttribute.Velocity;

        if (useInitialAsRestLength)
          readAttributes |= ParticleAttribute.InitialPosition;

        return new BindingRequirements(readAttributes, ParticleAttribute.Force, true);
      }
    }



    public StrandSpringForce(Direct3D11GraphicsDevice graphicsDevice)
    {
      this.graphicsDevice = graphicsDevice;
      shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<SpringShaders>(SchaderCollectionStorage.Default);
      cbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<data>();
    }

    public void Dispose()
    {
      Utilities.SafeDispose(ref cbuffer);
      graphicsDevice.ShaderCollectionFactory.Release(shaders);
    }

    public void Apply(Direct3D11GraphicsContext graphicsContext, IParticleBehaviourContext behaviourContext)
    {
      graphicsContext.SetComputeState(this.shaders.GetShader(Resolution, behaviourContext.ApplyOnSelection, useInitialAsRestLength));
 
      graphicsContext.WriteConstantBuffer(cbuffer, ref bufferData);
      graphicsContext.ResourceBindings.AttachConstantBuffer(cbuffer, 0, ResourceBindingStageFlags.Compute);

      behaviourContext.CountHandler.Attach(graphicsContext);

      // The dispatch size is StrandCount, not the particle count, e.g. 100 strands give
      // DispatchX(100).
      graphicsContext.DispatchX(StrandCount);
    }

    /// <summary>
    /// Strength and RestLength fill the first 16 bytes; Stiffness and Damping follow at offsets 16
    /// and 20.
    /// </summary>
    public struct data
    {
      public Vector3 Strength;
      public float RestLength;
      public float Stiffness;
      public float Damping;
    }

  }
}
