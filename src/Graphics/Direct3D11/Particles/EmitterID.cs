/*
 * Selects particles by comparing their emitter id with an integer reference value in a GPU compute
 * pass. Mode picks the equal or not-equal shader, and the context's HasSelection picks its
 * selection variant. Apply uploads the pending reference value to a dynamic constant buffer, binds
 * it at compute slot 0 and dispatches over all particles.
 */
using System;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    public class EmitterID : IParticleSelector, IDisposable
    {
        readonly Direct3D11GraphicsDevice graphicsDevice;

        EmitterIDShaders shaders;
        public enum CompareMode
        {
            Equal,
            NotEqual
        }

        struct data
        {
            public int referenceValue;
        }

        // data
        data bufferData;
        DynamicConstantBuffer cbuffer;

        /// <summary>
        /// Defaults to Equal, the first enum member.
        /// </summary>
        public CompareMode Mode;
        /// <summary>
        /// Write-only. The value is kept in bufferData and uploaded on the next Apply.
        /// </summary>
        public int ReferenceValue
        {
            set { bufferData.referenceValue = value; }
        }

        // IParticleSelector
        public bool Enabled
        {
            get; set;
        }
        public string Name
        {
            get { return "Emitter Id"; }
        }
        /// <summary>
        /// Reads only the EmitterID attribute and writes none.
        /// </summary>
        public BindingRequirements? BindingRequirements
        {
            get { return new BindingRequirements(ParticleAttribute.EmitterID, ParticleAttribute.None, true); }
        }


        public EmitterID(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<EmitterIDShaders>();

            cbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<data>();
        }

        public void Apply(Direct3D11GraphicsContext graphicsContext, IParticleSelectorContext selectorContext)
        {
            if (Mode == CompareMode.Equal)
                graphicsContext.SetComputeState(shaders.GetShaderEqual(selectorContext.HasSelection));
            else
                graphicsContext.SetComputeState(shaders.GetShaderNotEqual(selectorContext.HasSelection));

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
