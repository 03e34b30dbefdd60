/*
 * Scales the size of freshly emitted particles by random factors read from a lookup table. The
 * constructor builds an immutable table of 65,536 random floats and keeps its read view. Apply
 * uploads Amount, the table size and Seed, binds either CustomBufferView or the built-in table at
 * slot 0, and dispatches over emitted particles. Afterwards it detaches slot 0 only when the
 * custom view was used.
 */
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Maths;
using SeldaVik.Core.Maths.Generators;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
  public class SizeJitter : IParticleBehaviour
  {
    private Direct3D11GraphicsDevice graphicsDevice;
    private JitterShaders shaders;

    data bufferData;
    private DynamicConstantBuffer cbuffer;
    private StructuredBufferReadView jitterBufferView;

    public float Amount;
    public int Seed;
    /// <summary>
    /// When set, replaces the built-in table for the next Apply. JitterCount stays at 65536 either
    /// way, since only the constructor sets it.
    /// </summary>
    public StructuredBufferReadView CustomBufferView;

    public ParticleBehaviourKind Kind
    {
      get { return ParticleBehaviourKind.PostEmitInitializer; }
    }

    public string Name
    {
      get { return "Size Jitter"; }
    }

    public BindingRequirements? BindingRequirements
    {
      get { return new BindingRequirements(ParticleAttribute.None, ParticleAttribute.Size, true); }
    }

    public bool Enabled { get; set; }

    public SizeJitter(Direct3D11GraphicsDevice graphicsDevice)
    {
      this.graphicsDevice = graphicsDevice;
      this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<JitterShaders>(SchaderCollectionStorage.Default);
      cbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<data>();
      // The buffer is disposed after its read view is acquired, and the view is kept until
      // Dispose.
      using (var jitterBuffer = graphicsDevice.ResourceFactory.CreateImmutableStructuredBuffer(RandomGenerator.GenerateFloat(1 << 16, 0, 1)))
      {
        jitterBufferView = jitterBuffer.AcquireReadView();
      }
      bufferData.JitterCount = 1 << 16;
    }


    public void Dispose()
    {
      Utilities.SafeDispose(ref cbuffer);
      Utilities.SafeDispose(ref jitterBufferView);
      graphicsDevice.ShaderCollectionFactory.Release(shaders);
    }

    public void Apply(Direct3D11GraphicsContext graphicsContext, IParticleBehaviourContext behaviourContext)
    {
      bufferData.Amount = Amount;
      bufferData.JitterSeed = (uint) Seed;

      graphicsContext.SetComputeState(shaders.ApplySize());
      graphicsContext.WriteConstantBuffer(cbuffer, ref bufferData);

      graphicsContext.ResourceBindings.AttachConstantBuffer(cbuffer, 0, ResourceBindingStageFlags.Compute);
      // A null CustomBufferView falls back to the table built in the constructor.
      if (this.CustomBufferView != null)
        graphicsContext.ResourceBindings.AttachBufferReadView(CustomBufferView, 0, ResourceBindingStageFlags.Compute);
      else
        graphicsContext.ResourceBindings.AttachBufferReadView(jitterBufferView, 0, ResourceBindingStageFlags.Compute);

      behaviourContext.DispatchEmitted(graphicsContext);

      if (this.CustomBufferView != null)
        graphicsContext.ResourceBindings.DetachResourceReadView(0, ResourceBindingStageFlags.Compute);


    }

    /// <summary>
    /// Three 4-byte fields packed in order: Amount at offset 0, JitterCount at 4, JitterSeed at 8.
    /// </summary>
    struct data
    {
      public float Amount;
      public uint JitterCount;
      public uint JitterSeed;

    }
  }
}
