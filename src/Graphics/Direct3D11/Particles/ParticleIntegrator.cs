/*
 * Advances the particle simulation by one step on the GPU, choosing between a plain integration
 * pass and a collider path. With no enabled colliders it binds the delta-time buffer and runs one
 * integrate shader. With colliders it first applies forces and clears the collision buffer, queues
 * one render command per collider inside a "Colliders" command group, and then integrates against
 * the collision results. Each integrate pass is preceded by attaching the delta-time constant
 * buffer at compute slot 0.
 */
using System.Collections.Generic;
using SeldaVik.Core;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
  public class ParticleIntegrator : IParticleIntegrator
  {
    private Direct3D11GraphicsDevice graphicsDevice;
    private IntegratorShaders integratorShaders;
    /// <summary>
    /// Supplies the resource binder whose attribute checks decide the shader variants, and the
    /// dispatch used for the collider passes.
    /// </summary>
    private ParticleColliderContext colliderContext;

    /// <summary>
    /// Never written in this class; Integrate only attaches it to compute slot 0.
    /// </summary>
    private DynamicConstantBuffer deltaTimeBuffer;


    public ParticleIntegrator(Direct3D11GraphicsDevice graphicsDevice, IntegratorShaders integratorShaders, ParticleColliderContext colliderContext, DynamicConstantBuffer deltaTimeBuffer)
    {
      this.graphicsDevice = graphicsDevice;
      this.integratorShaders = integratorShaders;
      this.colliderContext = colliderContext;
      this.deltaTimeBuffer = deltaTimeBuffer;
    }

    public void Integrate(Direct3D11GraphicsContext graphicsContext, ParticleBehaviourContext behaviourContext, List<IParticleCollider> enabledColliders, float deltaTime)
    {
      if (enabledColliders.Count > 0)
      {
        graphicsContext.ResourceBindings.AttachConstantBuffer(deltaTimeBuffer, 0, ResourceBindingStageFlags.Compute);

        this.SetupForColliders(graphicsContext, behaviourContext);
        // Colliders get the delta time and the fixed value 20 before their render commands are
        // queued.
        this.colliderContext.SetSettings(graphicsContext, deltaTime, 20);

        graphicsDevice.CommandEncoder.PushGroupNameOnly("Colliders");

        // Each collider is wrapped in a ColliderRenderCommand that shares the same
        // colliderContext, and the commands are pushed to the encoder in list order.
        for (int i = 0; i < enabledColliders.Count; i++)
        {
          var collider = enabledColliders[i];
          var commandRenderCollider = new ColliderRenderCommand() { Collider = collider, Context = colliderContext};
          graphicsDevice.CommandEncoder.PushBaseCommand(commandRenderCollider);
        }

        graphicsDevice.CommandEncoder.PopGroup();

        // Slot 0 is attached again after the collider steps, which may have bound other constant
        // buffers there, so the integrate shader reads the delta time.
        graphicsContext.ResourceBindings.AttachConstantBuffer(deltaTimeBuffer, 0, ResourceBindingStageFlags.Compute);

        this.IntegrateWithCollider(graphicsContext, behaviourContext);
      }
      else
      {
        graphicsContext.ResourceBindings.AttachConstantBuffer(deltaTimeBuffer, 0, ResourceBindingStageFlags.Compute);

        this.IntegrateSimple(graphicsContext, behaviourContext);
      }
    }

    /// <summary>
    /// Reads position, velocity and force, and adds age to the reads and mass to the writes when
    /// the collider context's binder reports them. The same flags choose the shader, e.g. age
    /// without mass selects integrate entry 2. The binding is disposed only after the dispatch, so
    /// the resources stay bound while it runs.
    /// </summary>
    private void IntegrateSimple(Direct3D11GraphicsContext graphicsContext, ParticleBehaviourContext behaviourContext)
    {
      var requiredReadBit = ParticleAttribute.Position | ParticleAttribute.Velocity | ParticleAttribute.Force;
      var requiredWriteBit = ParticleAttribute.None;
      bool hasMass = colliderContext.ResourceBinder.HasAttribute(ParticleAttribute.Mass);
      bool hasAge = colliderContext.ResourceBinder.HasAttribute(ParticleAttribute.Age);

      if (hasMass)
        requiredWriteBit |= ParticleAttribute.Mass;
      if (hasAge)
        requiredReadBit |= ParticleAttribute.Age;

      graphicsContext.SetComputeState(this.integratorShaders.Integrate(hasAge, hasMass));
      var binderResult = behaviourContext.ResourceBinder.Bind(graphicsContext, requiredWriteBit, 0, requiredReadBit, 0);

      behaviourContext.DispatchAll(graphicsContext);

      binderResult.Dispose();
    }


    /// <summary>
    /// Runs two passes. The first is the apply-forces shader over all particles, with velocity and
    /// force bound for writing and mass bound for reading when present. The second is the
    /// reset-collision-buffer shader, run through the collider context's dispatch. Both bindings
    /// are disposed before the reset pass is set up.
    /// </summary>
    private void SetupForColliders(Direct3D11GraphicsContext graphicsContext, ParticleBehaviourContext behaviourContext)
    {
      var requiredWriteBit = ParticleAttribute.None;
      bool hasMass = colliderContext.ResourceBinder.HasAttribute(ParticleAttribute.Mass);

      // This updates the mask before the bindings are made, so mass is bound for the shader.
      if (hasMass)
        requiredWriteBit |= ParticleAttribute.Mass;
      var writeResult = behaviourContext.ResourceBinder.BindForWrite(graphicsContext, ParticleAttribute.Velocity | ParticleAttribute.Force, 0);
      var readResult = this.colliderContext.ResourceBinder.BindForRead(graphicsContext, requiredWriteBit, 0);

      graphicsContext.SetComputeState(this.integratorShaders.ApplyForces(hasMass));
      behaviourContext.DispatchAll(graphicsContext);

      writeResult.Dispose();
      readResult.Dispose();

      graphicsContext.SetComputeState(this.integratorShaders.ResetCollisionBuffer());
      this.colliderContext.DispatchForIntegration(graphicsContext);
    }

    private void IntegrateWithCollider(Direct3D11GraphicsContext graphicsContext, ParticleBehaviourContext behaviourContext)
    {
      // Position and velocity are always written. Age and collision data join the write mask only
      // when the binder holds them, and no attribute is read.
      var requiredWriteBit = ParticleAttribute.Position | ParticleAttribute.Velocity;
      var requiredReadBit = ParticleAttribute.None;
      bool hasAge = this.colliderContext.ResourceBinder.HasAttribute(ParticleAttribute.Age);
      bool hasCollisionData = this.colliderContext.ResourceBinder.HasAttribute(ParticleAttribute.CollisionData);

      if (hasAge)
        requiredWriteBit |= ParticleAttribute.Age;
      if (hasCollisionData)
        requiredWriteBit |= ParticleAttribute.CollisionData;

      // The shader variant follows the same two flags, e.g. age with collision data gives index 3.
      graphicsContext.SetComputeState(this.integratorShaders.IntegrateCollider(hasAge, hasCollisionData));

      var writeResult = this.colliderContext.ResourceBinder.BindForWrite(graphicsContext, requiredWriteBit, 0);
      var readResult = this.colliderContext.ResourceBinder.BindForRead(graphicsContext, requiredReadBit, 0);

      // Dispatched through the collider context rather than the behaviour context, like the reset
      // pass in SetupForColliders.
      this.colliderContext.DispatchForIntegration(graphicsContext);

      writeResult.Dispose();
      readResult.Dispose();
    }



  }
}
