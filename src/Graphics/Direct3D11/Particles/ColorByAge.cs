/*
 * Sets particle color from age by sampling a curve texture in a compute pass that runs after
 * integration. Apply does nothing unless CurveTexture is set. Otherwise it picks the single-curve
 * or curve-array shader, binds the texture at the context's first read slot and the sampler and
 * constant buffer at slot 0, dispatches over all particles and then detaches the texture. Speed is
 * only stored into the buffer struct and reaches the GPU on the next Apply.
 */
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Maths;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
  public class ColorByAge : IParticleBehaviour, System.IDisposable
  {
    private readonly Direct3D11GraphicsDevice graphicsDevice;
    private ColorByAgeShaders shaders;

    data bufferData;
    DynamicConstantBuffer cbuffer;
    /// <summary>
    /// Passed to every shader lookup; the constructor sets it to Rgba.
    /// </summary>
    public ColorByAgeShaders.ColorWriteMode ColorWriteMode;
    public Texture1dReadView CurveTexture;
    public SharpDX.Direct3D11.SamplerState CurveSampler;

    /// <summary>
    /// Write-only: the value goes straight into bufferData and is uploaded when Apply runs.
    /// </summary>
    public float Speed
    {
      set { bufferData.speed = value; }
    }

    public ParticleBehaviourKind Kind
    {
      get { return ParticleBehaviourKind.PostIntegrate; }
    }

    public bool Enabled { get; set; }

    public string Name
    {
      get { return "Color By Age"; }
    }

    public BindingRequirements? BindingRequirements
    {
      get { return new BindingRequirements(ParticleAttribute.Age, ParticleAttribute.Color, true); }
    }

    public ColorByAge(Direct3D11GraphicsDevice graphicsDevice)
    {
      this.graphicsDevice = graphicsDevice;
      this.shaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<ColorByAgeShaders>(SchaderCollectionStorage.Default);
      cbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<data>();

      this.ColorWriteMode = ColorByAgeShaders.ColorWriteMode.Rgba;
    }

    public void Dispose()
    {
      this.graphicsDevice.ShaderCollectionFactory.Release(this.shaders);
      Utilities.SafeDispose(ref cbuffer);
    }

    public void Apply(Direct3D11GraphicsContext graphicsContext, IParticleBehaviourContext behaviourContext)
    {
      if (this.CurveTexture != null)
      {
        // A texture array with more than one slice counts as several curves, so the array shader
        // is used and curveCount gets the slice count, e.g. 4 for an array of four.
        if (this.CurveTexture.ParentTexture.Description.ArraySize > 1)
        {
          this.bufferData.curveCount = (uint) this.CurveTexture.ParentTexture.Description.ArraySize;
          graphicsContext.SetComputeState(this.shaders.GetCurveArrayShader(ColorWriteMode, behaviourContext.ApplyOnSelection));
        }
        else
          graphicsContext.SetComputeState(this.shaders.GetCurveShader(ColorWriteMode, behaviourContext.ApplyOnSelection));

        graphicsContext.ResourceBindings.AttachTextureReadView(this.CurveTexture, behaviourContext.StartReadSlot, ResourceBindingStageFlags.Compute);
        graphicsContext.ResourceBindings.AttachSampler(this.CurveSampler, 0, ResourceBindingStageFlags.Compute);

        
        graphicsContext.WriteConstantBuffer(cbuffer, ref bufferData);
        graphicsContext.ResourceBindings.AttachConstantBuffer(cbuffer, 0, ResourceBindingStageFlags.Compute);
        behaviourContext.DispatchAll(graphicsContext);

        // Detaching the read slot after the dispatch keeps the curve texture from staying bound to
        // the compute stage for later passes.
        graphicsContext.ResourceBindings.DetachResourceReadView(behaviourContext.StartReadSlot, ResourceBindingStageFlags.Compute);
      }
    }

    /// <summary>
    /// Field order, speed then curveCount, sets the layout the constant buffer is created from and
    /// the shader reads at slot 0.
    /// </summary>
    struct data
    {
      public float speed;
      public uint curveCount;
    }
  }
}
