/*
 * Selects particles by comparing their age with a reference value in a GPU compute pass. Mode
 * picks the younger or older shader, and the context's HasSelection picks the variant that works
 * on an existing selection. Apply writes the pending reference value to a dynamic constant buffer,
 * binds it at compute slot 0 and dispatches over all particles.
 */
using System;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Collections;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    public class AgeCompare : IParticleSelector, IDisposable
    {
        readonly Direct3D11GraphicsDevice graphicsDevice;

        AgeCompareShaders shaders;

        public enum CompareMode
        {
            Younger,
            Older
        }

        struct data
        {
            public float referenceValue;
        }

        // data
        data bufferData;
        DynamicConstantBuffer cbuffer;
        /// <summary>
        /// Defaults to Younger, the first enum member.
        /// </summary>
        public CompareMode Mode;
        /// <summary>
        /// Write-only. The value is kept in bufferData and reaches the GPU only on the next Apply.
        /// </summary>
        public float ReferenceValue
        {
            set { bufferData.referenceValue = value; }
        }

        // IParticleSelector
        public string Name
        {
            get { return "Age Compare"; }
        }
        public bool Enabled
        {
            get; set;
        }
        /// <summary>
        /// Reads only the Age attribute and writes none.
        /// </summary>
        public BindingRequirements? BindingRequirements
        {
            get { return new BindingRequirements(ParticleAttribute.Age, ParticleAttribute.None, true); }
        }


        public AgeCompare(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<AgeCompareShaders>();

            cbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<data>();
        }

        public void Apply(Direct3D11GraphicsContext graphicsContext, IParticleSelectorContext selectorContext)
        {
            if (Mode == CompareMode.Younger)
                graphicsContext.SetComputeState(shaders.GetShaderYounder(selectorContext.HasSelection));
            else
                graphicsContext.SetComputeState(shaders.GetShaderOlder(selectorContext.HasSelection));

            // Uploaded on every Apply, so a ReferenceValue changed since the last call is current
            // when dispatching.
            graphicsContext.WriteConstantBuffer(cbuffer, ref bufferData);
            graphicsContext.ResourceBindings.AttachConstantBuffer(cbuffer, 0, ResourceBindingStageFlags.Compute);

            selectorContext.DispatchAll(graphicsContext);
        }

        public void Dispose()
        {
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
            cbuffer.Dispose();
        }
    }
}
