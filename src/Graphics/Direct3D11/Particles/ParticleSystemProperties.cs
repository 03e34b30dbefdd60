namespace SeldaVik.Graphics.Direct3D11.Particles
{
    /// <summary>
    /// Capacity and attribute layout of a particle system, plus its emit and counter options.
    /// </summary>
    public class ParticleSystemProperties
    {
        public int Count = 65536;
        public int MaxNeighbours = 96;
        public ParticleAttribute Attributes = ParticleAttribute.Position | ParticleAttribute.Velocity | ParticleAttribute.Force;
        public bool EmitOnResetOnly;
        public bool StopEmitWhenFull;
        public bool EmitLast = true;
        public bool GpuCounter;
        public SpatialStructureKind SpatialStructure = SpatialStructureKind.None;

        public ParticleSystemProperties Clone()
        {
            return (ParticleSystemProperties)this.MemberwiseClone();
        }
    }
}
