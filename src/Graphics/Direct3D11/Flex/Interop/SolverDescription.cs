namespace SeldaVik.Graphics.Direct3D11.Flex.Interop
{
    /// <summary>
    /// Passed by reference to native code, so field order and types must stay matched to the native
    /// solver description.
    /// </summary>
    public struct SolverDescription
    {
        public FeatureMode featureMode;
        /// <summary>
        /// Maximum number of particles
        /// </summary>
        public int maxParticles;

        /// <summary>
        /// Maximum number of diffuse particles
        /// </summary>
        public int maxDiffuseParticles;

        /// <summary>
        /// Maximum number of neighbors per-particle
        /// </summary>
        public int maxNeighborsPerParticle;

        /// <summary>
        /// Maximum number of contacts stored per-particle
        /// </summary>
        public int maxContactsPerParticle;

        /// <summary>
        /// Default() with no arguments gives 65536 particles, 0 diffuse particles, 96 neighbors and
        /// 6 contacts per particle.
        /// </summary>
        public static SolverDescription Default(int maxParticles = 65536, int maxDiffuseParticles = 0)

        {
            var solverDesc = new SolverDescription() { featureMode = FeatureMode.Default };
            solverDesc.maxDiffuseParticles = maxDiffuseParticles;
            solverDesc.maxNeighborsPerParticle = 96;
            solverDesc.maxParticles = maxParticles;
            solverDesc.maxContactsPerParticle = 6;
            return solverDesc;
        }
    }
}
