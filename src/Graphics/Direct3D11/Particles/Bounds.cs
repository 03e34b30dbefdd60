/*
 * Keeps particles inside an axis-aligned box after integration, using one of three compute shaders
 * chosen by Mode. The constructor gets a shader collection and a dynamic constant buffer. Apply
 * copies MinimumBounds and MaximumBounds into the padded struct, picks the shader, uploads the
 * struct to compute constant slot 0 and dispatches over all particles. Dispose releases the
 * collection and the buffer.
 */
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Maths;
using SharpDX;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
  public class Bounds : IParticleBehaviour, System.IDisposable
  {
    private readonly Direct3D11GraphicsDevice graphicsDevice;
    private BoundsShaders shaders;

    /// <summary>
    /// CPU copy of the constant buffer, refilled from the public bounds on every Apply, so edits to
    /// MinimumBounds or MaximumBounds take effect at the next call.
    /// </summary>
    data bufferData;
    private DynamicConstantBuffer cbuffer;

    public Vector3 MinimumBounds;
    public Vector3 MaximumBounds;
    public BoundsMode Mode;

    public bool Enabled { get; set; }

    public enum BoundsMode
    {
      Wrap,        // Wrap particles around to the opposite side of the bounds
      Origin,      // Move particles back to the origin
      Clamp,       // Clamp particle so they stay inside the bounds
    };

    public ParticleBehaviourKind Kind
    {
      get { return ParticleBehaviourKind.PostIntegrate; }
    }

    /// <summary>
    /// Position is always written. Origin mode also reads InitialPosition so particles can be moved
    /// back there, while the other modes read nothing extra.
    /// </summary>
    public BindingRequirements? BindingRequirements
    {
      get
      {
        if (this.Mode == BoundsMode.Origin)
          return new BindingRequirements(ParticleAttribute.InitialPosition, ParticleAttribute.Position, true);
        return new BindingRequirements(ParticleAttribute.None, ParticleAttribute.Position, true);
      }
    }

    public string Name
    {
      get { return "Bounds"; }
    }

    public Bounds(Direct3D11GraphicsDevice graphicsDevice)
    {
      this.graphicsDevice = graphicsDevice;
      this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<BoundsShaders>(SchaderCollectionStorage.Default);
      cbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<data>();
    }

    public void Dispose()
    {
      graphicsDevice.ShaderCollectionFactory.Release(shaders);
      Utilities.SafeDispose(ref cbuffer);
    }

    public void Apply(Direct3D11GraphicsContext graphicsContext, IParticleBehaviourContext behaviourContext)
    {
      bufferData.MinBounds = this.MinimumBounds;
      bufferData.MaxBounds = this.MaximumBounds;

      // Any Mode other than Origin or Wrap falls through to the clamp shader, and in this enum
      // that is only Clamp.
      if (this.Mode == BoundsMode.Origin)
        graphicsContext.SetComputeState(this.shaders.GetOriginShaders(behaviourContext.ApplyOnSelection));
      else if (this.Mode == BoundsMode.Wrap)
        graphicsContext.SetComputeState(this.shaders.GetWarpShader(behaviourContext.ApplyOnSelection));
      else
        graphicsContext.SetComputeState(this.shaders.GetClampShaders(behaviourContext.ApplyOnSelection));

      graphicsContext.WriteConstantBuffer(cbuffer, ref bufferData);
      graphicsContext.ResourceBindings.AttachConstantBuffer(cbuffer, 0, ResourceBindingStageFlags.Compute);
      behaviourContext.DispatchAll(graphicsContext);
    }

    struct data
    {
      public Vector3 MinBounds;
      /// <summary>
      /// Pads MinBounds to 16 bytes so MaxBounds starts at offset 16, matching HLSL constant
      /// packing, where a float3 may not cross a 16-byte register.
      /// </summary>
      private float pad;
      public Vector3 MaxBounds;
    }
  }
}
