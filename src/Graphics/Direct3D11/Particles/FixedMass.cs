/*
 * Selects particles by mass in a GPU compute pass that takes no parameters. Apply only sets the
 * shader variant that matches the context's HasSelection and dispatches over all particles, with
 * no constant buffer to upload.
 */
using System;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    public class FixedMass : IParticleSelector, IDisposable
    {
        readonly Direct3D11GraphicsDevice graphicsDevice;

        FixedMassShaders shaders;

        // IParticleSelector
        public bool Enabled
        {
            get; set;
        }
        public string Name
        {
            get { return "Fixed Mass"; }
        }
        /// <summary>
        /// Reads only the Mass attribute and writes none.
        /// </summary>
        public BindingRequirements? BindingRequirements
        {
            get { return new BindingRequirements(ParticleAttribute.Mass, ParticleAttribute.None, true); }
        }


        public FixedMass(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            shaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FixedMassShaders>();
        }

        public void Apply(Direct3D11GraphicsContext graphicsContext, IParticleSelectorContext selectorContext)
        {
            graphicsContext.SetComputeState(shaders.GetShader(selectorContext.HasSelection));

            selectorContext.DispatchAll(graphicsContext);
        }

        /// <summary>
        /// Only the shader collection is released, because this selector owns no buffer.
        /// </summary>
        public void Dispose()
        {
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
        }
    }
}
