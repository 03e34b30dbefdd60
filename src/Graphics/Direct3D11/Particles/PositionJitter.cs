/*
 * Offsets the position of freshly emitted particles by random amounts scaled per axis. The
 * constructor builds an immutable table of 65,536 random vectors and keeps only a read view of it.
 * Apply uploads Amount, the table size and Seed, binds the shader, the constant buffer and the
 * table at slot 0, and dispatches only over emitted particles. Dispose releases the constant
 * buffer, the view and the shader collection.
 */
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Maths;
using SeldaVik.Core.Maths.Generators;
using SharpDX;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
  public class PositionJitter : IParticleBehaviour
  {
    private Direct3D11GraphicsDevice graphicsDevice;
    private JitterShaders shaders;

    data bufferData;
    private DynamicConstantBuffer cbuffer;
    private StructuredBufferReadView jitterBufferView;
    public Vector3 Amount;
    /// <summary>
    /// Cast to uint in Apply, so a negative seed keeps its bit pattern, e.g. -1 becomes 4294967295.
    /// </summary>
    public int Seed;

    public string Name
    {
      get { return "Position Jitter"; }
    }

    public ParticleBehaviourKind Kind
    {
      get { return ParticleBehaviourKind.PostEmitInitializer; }
    }

    public BindingRequirements? BindingRequirements
    {
      get { return new BindingRequirements(ParticleAttribute.None, ParticleAttribute.Position, true); }
    }

    public bool Enabled { get; set; }

    public PositionJitter(Direct3D11GraphicsDevice graphicsDevice)
    {
      this.graphicsDevice = graphicsDevice;
      this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<JitterShaders>(SchaderCollectionStorage.Default);
      cbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<data>();
      // The buffer object is disposed when the using block ends; the acquired read view is the
      // only reference kept, and it is released in Dispose.
      using (var jitterBuffer = graphicsDevice.ResourceFactory.CreateImmutableStructuredBuffer(RandomGenerator.GenerateVector3(1 << 16, 0, 1)))
      {
        jitterBufferView = jitterBuffer.AcquireReadView();
      }
      // The table size is fixed at 1 << 16 = 65536, the same count generated above.
      bufferData.JitterCount = 1 << 16;
    }


    public void Apply(Direct3D11GraphicsContext graphicsContext, IParticleBehaviourContext behaviourContext)
    {
      bufferData.Amount = Amount;
      bufferData.JitterSeed = (uint) Seed;

      graphicsContext.SetComputeState(shaders.ApplyPosition());
      graphicsContext.WriteConstantBuffer(cbuffer, ref bufferData);
      graphicsContext.ResourceBindings.AttachConstantBuffer(cbuffer, 0, ResourceBindingStageFlags.Compute);
      graphicsContext.ResourceBindings.AttachBufferReadView(jitterBufferView, 0, ResourceBindingStageFlags.Compute);
      
      behaviourContext.DispatchEmitted(graphicsContext);
    }

    public void Dispose()
    {
      Utilities.SafeDispose(ref cbuffer);
      Utilities.SafeDispose(ref jitterBufferView);
      graphicsDevice.ShaderCollectionFactory.Release(shaders);
    }

    struct data
    {
      /// <summary>
      /// Vector3 Amount plus JitterCount fill one 16-byte register, so JitterSeed starts the next
      /// one at offset 16.
      /// </summary>
      public Vector3 Amount;
      public uint JitterCount;
      public uint JitterSeed;
    }
  }
}
