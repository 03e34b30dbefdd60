/*
 * Two colliders, box and plane, that each dispatch a compute shader from a shared
 * RayColliderShaders collection. Property setters stage shape data and a restitution value in a
 * private struct. Apply uploads the struct to constant buffer slot 0 and runs the collider
 * context's dispatch. Each collider owns its constant buffer and releases the collection through
 * the factory on Dispose.
 */
namespace SeldaVik.Graphics.Direct3D11.Particles
{
    using System;
    using SharpDX;
    using SharpDX.Direct3D11;
    using Buffer = SharpDX.Direct3D11.Buffer;

    /// <summary>
    /// Collides particles against an oriented box. The box is given as local bounds plus a
    /// transform.
    /// </summary>
    public class BoxCollider : IParticleCollider
    {
        #region Constructors and Destructors

        public BoxCollider(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<RayColliderShaders>();
            cbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<data>();
        }

        #endregion

        #region Public Properties

        public float Restitution
        {
            set
            {
                this.bufferData.Restitution = value;
            }
        }

        /// <summary>
        /// Only the minimum and maximum corners are kept, in the box's local space before Transform
        /// is applied.
        /// </summary>
        public BoundingBox Box
        {
            set
            {
                this.bufferData.boundsMin = value.Minimum;
                this.bufferData.boundsMax = value.Maximum;
            }
        }

        /// <summary>
        /// Setting Transform also recomputes the stored inverse, so the two can never get out of
        /// step. A singular matrix yields whatever Matrix.Invert produces for it.
        /// </summary>
        public Matrix Transform
        {
            set
            {
                // The matrix is stored transposed, which is the layout the shader reads from the
                // constant buffer.
                this.bufferData.boxTransform = Matrix.Transpose(value);
                // Inverting the transposed matrix gives the transpose of the inverse, so both
                // matrices end up in the same transposed layout.
                Matrix.Invert(ref this.bufferData.boxTransform, out this.bufferData.boxTransformInverse);
            }
        }

        #endregion

        #region Implementation of IParticleCollider

        public string Name
        {
            get
            {
                return "Box";
            }
        }

        public bool Enabled { get; set; }

        /// <summary>
        /// Box() selects the box kernel. The staged struct is then written and bound at compute
        /// slot 0 before the dispatch, so the shader uses the latest Box, Transform and
        /// Restitution.
        /// </summary>
        public void Apply(Direct3D11GraphicsContext graphicsContext, IParticleColliderContext colliderContext)
        {
            graphicsContext.SetComputeState(this.shaders.Box());
            graphicsContext.WriteConstantBuffer(this.cbuffer, ref this.bufferData);

            graphicsContext.ResourceBindings.AttachConstantBuffer(this.cbuffer, 0, ResourceBindingStageFlags.Compute);
            colliderContext.DispatchAll(graphicsContext);
        }

        #endregion

        #region Implementation of IDisposable

        /// <summary>
        /// Releases the shared shader collection through the factory and disposes the constant
        /// buffer this collider owns.
        /// </summary>
        public void Dispose()
        {
            this.graphicsDevice.ShaderCollectionFactory.Release(this.shaders);
            this.cbuffer.Dispose();
        }

        #endregion

        #region Fields

        private readonly Direct3D11GraphicsDevice graphicsDevice;

        private RayColliderShaders shaders;

        private data bufferData;

        private DynamicConstantBuffer cbuffer;

        #endregion

        /// <summary>
        /// Two 4x4 float matrices take bytes 0 to 127. boundsMin is at 128, the pad at 140,
        /// boundsMax at 144, and Restitution at 156, for 160 bytes in all.
        /// </summary>
        private struct data
        {
            public Matrix boxTransform;
            public Matrix boxTransformInverse;
            public Vector3 boundsMin;
            /// <summary>
            /// Without this pad, boundsMax would start at byte 140 and straddle the 16-byte
            /// register boundary at 144. The shader packing does not allow that for a float3.
            /// </summary>
            private float pad;
            public Vector3 boundsMax;
            public float Restitution;
        }
    }

    /// <summary>
    /// Collides particles against an infinite plane, with the same upload-and-dispatch pattern as
    /// BoxCollider but a smaller parameter struct.
    /// </summary>
    public class PlaneCollider : IParticleCollider
    {
        #region Constructors and Destructors

        public PlaneCollider(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<RayColliderShaders>();
            cbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<data>();
        }

        #endregion

        #region Public Properties

        public float Restitution
        {
            set
            {
                this.bufferData.Restitution = value;
            }
        }

        /// <summary>
        /// The Plane is stored unchanged, with no normalisation. The shader receives exactly the
        /// normal and distance given here.
        /// </summary>
        public Plane Plane
        {
            set
            {
                this.bufferData.plane = value;
            }
        }

        #endregion

        #region Implementation of IParticleCollider

        public string Name
        {
            get
            {
                return "Plane";
            }
        }

        public bool Enabled { get; set; }

        /// <summary>
        /// Uses the Plane() kernel from the shared collection. The struct is written and bound at
        /// compute slot 0 before the dispatch.
        /// </summary>
        public void Apply(Direct3D11GraphicsContext graphicsContext, IParticleColliderContext colliderContext)
        {
            graphicsContext.SetComputeState(this.shaders.Plane());
            graphicsContext.WriteConstantBuffer(this.cbuffer, ref this.bufferData);

            graphicsContext.ResourceBindings.AttachConstantBuffer(this.cbuffer, 0, ResourceBindingStageFlags.Compute);
            colliderContext.DispatchAll(graphicsContext);
        }

        #endregion

        #region Implementation of IDisposable

        public void Dispose()
        {
            this.graphicsDevice.ShaderCollectionFactory.Release(this.shaders);
            this.cbuffer.Dispose();
        }

        #endregion

        #region Fields

        private readonly Direct3D11GraphicsDevice graphicsDevice;

        private RayColliderShaders shaders;

        private data bufferData;

        private DynamicConstantBuffer cbuffer;

        #endregion

        /// <summary>
        /// A SharpDX Plane is a Vector3 normal plus a float distance, 16 bytes in all, so
        /// Restitution starts the next 16-byte register at offset 16.
        /// </summary>
        private struct data
        {
            public Plane plane;
            public float Restitution;
        }
    }
}
