/*
 * A post-integrate behaviour that reads Age and writes Size. It has three modes: a linear formula
 * when no curve texture is set, a single curve when the 1D texture has one array slice, and a
 * curve array when it has more. Speed and Multiplier are staged on the CPU, and Apply uploads them
 * together with the derived curve count to constant buffer slot 0. The curve texture, when
 * present, is bound for the length of one dispatch.
 */
namespace SeldaVik.Graphics.Direct3D11.Particles
{
    using System;
    using SeldaVik.Core;
    using SharpDX;
    using SharpDX.Direct3D11;
    using Utilities = SeldaVik.Core.Utilities;

    public class SizeByAge : IParticleBehaviour, IDisposable
    {
        #region Constructors and Destructors

        public SizeByAge(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<SizeByAgeShaders>();
            cbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<data>();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Speed and Multiplier only update the staged struct. They reach the shader at the next
        /// Apply.
        /// </summary>
        public float Speed
        {
            set
            {
                this.bufferData.speed = value;
            }
        }

        public float Multiplier
        {
            set
            {
                this.bufferData.multiplier = value;
            }
        }

        #endregion

        #region Implementation of IParticleBehaviour

        public ParticleBehaviourKind Kind
        {
            get
            {
                return ParticleBehaviourKind.PostIntegrate;
            }
        }

        public bool Enabled { get; set; }

        public string Name
        {
            get
            {
                return "Size By Age";
            }
        }

        public BindingRequirements? BindingRequirements
        {
            get
            {
                return new BindingRequirements(ParticleAttribute.Age, ParticleAttribute.Size, true);
            }
        }

        /// <summary>
        /// The shader variant has to be chosen before the curve resources are bound. The constant
        /// buffer is written after curveCount is updated, so the shader sees the count that matches
        /// the chosen variant.
        /// </summary>
        public void Apply(Direct3D11GraphicsContext graphicsContext, IParticleBehaviourContext behaviourContext)
        {
            if (this.CurveTexture != null)
            {
                // curveCount is taken from the array size of the parent texture. A texture with an
                // ArraySize of 4 gives 4 curves.
                this.bufferData.curveCount = (uint)this.CurveTexture.ParentTexture.Description.ArraySize;
                // With ArraySize 4 the curve-array variant runs. With ArraySize 1 the count is 1
                // and the single-curve variant runs instead.
                if (this.bufferData.curveCount > 1)
                {
                    graphicsContext.SetComputeState(this.shaders.GetCurveArrayShader(behaviourContext.ApplyOnSelection));
                }
                else
                {
                    graphicsContext.SetComputeState(this.shaders.GetCurveShader(behaviourContext.ApplyOnSelection));
                }

                // The curve texture goes at the context's first read slot, and the sampler goes at
                // sampler slot 0.
                graphicsContext.ResourceBindings.AttachTextureReadView(
                    this.CurveTexture,
                    behaviourContext.StartReadSlot,
                    ResourceBindingStageFlags.Compute);
                // CurveSampler is bound as given, with no null check, whenever CurveTexture is
                // set.
                graphicsContext.ResourceBindings.AttachSampler(this.CurveSampler, 0, ResourceBindingStageFlags.Compute);
            }
            else
            {
                graphicsContext.SetComputeState(this.shaders.GetLinearShader(behaviourContext.ApplyOnSelection));
            }

            // This write also carries curveCount. Moving it above the curve branch would upload
            // the count from the previous Apply.
            graphicsContext.WriteConstantBuffer(this.cbuffer, ref this.bufferData);

            graphicsContext.ResourceBindings.AttachConstantBuffer(this.cbuffer, 0, ResourceBindingStageFlags.Compute);
            behaviourContext.DispatchAll(graphicsContext);

            // Only the texture read view is unbound, which frees StartReadSlot for later
            // behaviours. The sampler binding is left in place.
            if (this.CurveTexture != null)
            {
                graphicsContext.ResourceBindings.DetachResourceReadView(
                    behaviourContext.StartReadSlot,
                    ResourceBindingStageFlags.Compute);
            }
        }

        #endregion

        #region Implementation of IDisposable

        /// <summary>
        /// Releases the shader collection through the factory and disposes the owned constant
        /// buffer. CurveTexture and CurveSampler belong to the caller and are not released.
        /// </summary>
        public void Dispose()
        {
            this.graphicsDevice.ShaderCollectionFactory.Release(this.shaders);
            Utilities.SafeDispose(ref this.cbuffer);
        }

        #endregion

        #region Fields

        private readonly Direct3D11GraphicsDevice graphicsDevice;

        private SizeByAgeShaders shaders;

        private data bufferData;

        private DynamicConstantBuffer cbuffer;

        /// <summary>
        /// Optional and caller-owned. A null value selects the linear path, and any other value
        /// selects one of the two curve paths.
        /// </summary>
        public Texture1dReadView CurveTexture;

        public SamplerState CurveSampler;

        #endregion

        /// <summary>
        /// speed sits at byte offset 0, multiplier at 4 and curveCount at 8, giving 12 bytes that
        /// must match the shader's constant buffer layout.
        /// </summary>
        private struct data
        {
            public float speed;
            public float multiplier;
            public uint curveCount;
        }
    }
}
