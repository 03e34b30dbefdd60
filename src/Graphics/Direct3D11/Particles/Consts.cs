/*
 * Shared constants for the particle system. They include a group size of 128 and shader folder
 * paths that all sit under /fx/particles/. They also set the slots where collision, selection,
 * emit and region data are bound.
 */
namespace SeldaVik.Graphics.Direct3D11.Particles
{
    public static class Consts
    {
        public const int BehaviourGroupSize = 128;
        public const string BaseParticlesPath = "/fx/particles/";
        public const string BaseEmitterPath = "/fx/particles/emitters/";
        public const string BaseInitializerPath = "/fx/particles/initializers/";
        public const string BaseBehaviourPath = "/fx/particles/behaviours/";
        public const string BaseColliderPath = "/fx/particles/colliders/";
		public const string BaseSelectorPath = "/fx/particles/selectors/";
        public const string BaseForceBehaviourPath = "/fx/particles/behaviours/force/";
		/// <summary>
		/// The force, post-integrate and pre-integrate folders all sit under the behaviours folder.
		/// </summary>
		public const string BasePostIntegrateBehaviourPath = "/fx/particles/behaviours/postintegrate/";
		public const string BasePreIntegrateBehaviourPath = "/fx/particles/behaviours/preintegrate/";

        public const int CollisionSettingsConstantBufferSlot = 4;
        public const int CollisionBufferReadSlot = 115;
        /// <summary>
        /// Shares slot 7 with SelectionBufferWriteSlot, so only one of the two write buffers can
        /// occupy that slot at a time.
        /// </summary>
        public const int CollisionBufferWriteSlot = 7;
        /// <summary>
        /// The selection count and selection data are read from adjacent slots 113 and 114, just
        /// below collision reads at 115.
        /// </summary>
        public const int SelectionCountBufferReadSlot = 113;
        public const int SelectionBufferReadSlot = 114;
        public const int SelectionBufferWriteSlot = 7;

        /// <summary>
        /// Slot for additional emit data associated to each particle
        /// </summary>
        public const int EmitDataSlot = 11;

        /// <summary>
        /// Slot for particle's system region data
        /// </summary>
        public const int RegionInfoSlot = 10;
    }
}
