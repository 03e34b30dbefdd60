/*
 * Gives renderers and later passes read access to a particle system: attribute views from the data
 * store, the collision buffer, emit data from the count handler and, when a selection is present,
 * its index view. The drawing methods pick the selection's indirect draw when one is set and the
 * count handler's draw otherwise. LastStepSize and FrameIndex are public fields that callers set
 * and read directly.
 */
namespace SeldaVik.Graphics.Direct3D11.Particles
{
    // mutably wraps data 
    public sealed class ParticleReader
    {
        private readonly IParticleDataStore dataStore;
        private readonly IParticleCountHandler countHandler;
        /// <summary>
        /// May be null; a null selection means every particle is used.
        /// </summary>
        private readonly ParticleSelection selection;

        // memo values
        private StructuredBufferReadView collisionDataBuffer;

        private ParticleSystemProperties properties;

        public float LastStepSize;
        public int FrameIndex;

        public ParticleReader(ParticleSystemProperties    properties,
                              IParticleDataStore          dataStore,
                              IParticleCountHandler       countHandler,
                              ParticleSelection           particleSelection,
                              StructuredBufferReadView    collisionDataBuffer)
        {
            this.properties = properties;
            this.dataStore = dataStore;
            this.countHandler = countHandler;

            this.selection = particleSelection;
            this.collisionDataBuffer = collisionDataBuffer;
        }

        public IParticleCountHandler CountHandler => countHandler;

        public bool HasAttribute(ParticleAttribute attribute)
        {
            return dataStore.HasAttribute(attribute);
        }

        public StructuredBufferReadView GetReadView(ParticleAttribute attribute)
        {
            return dataStore.GetReadView(attribute);
        }

        public StructuredBufferReadView GetCollisionInfo()
        {
            return collisionDataBuffer;
        }

        public ParticleSystemProperties Properties => properties;

        public ParticleEmitData GetEmitData(Direct3D11GraphicsContext graphicsContext)
        {
            return countHandler.GetEmitData(graphicsContext);
        }

        public bool IsSelectionEnabled => selection != null;

        public StructuredBufferReadView GetSelectionView()
        {
            // Returns null when there is no selection.
            return selection?.ReadIndexView;
        }

        public void DrawPoints(Direct3D11GraphicsContext graphicsContext)
        {
            if (selection != null)
            {
                // Draws only the selected particles, using the draw arguments the selection built
                // in its own buffer.
                selection.DrawPoints(graphicsContext);
            }
            else
            {
                countHandler.DrawPoints(graphicsContext);
            }
        }

        public void DrawGeometry(Direct3D11GraphicsContext graphicsContext, Geometry geometry)
        {
            // With a selection attached nothing is drawn here; geometry is drawn only through the
            // count handler for the whole system.
            if (selection == null)
            {
                countHandler.DrawGeometry(graphicsContext, geometry);
            }
        }
    }
}
