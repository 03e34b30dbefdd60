using System.Linq;
using SeldaVik.Core.Attributes;
using SeldaVik.Graphics.Direct3D11.Flex.Interop;
using SeldaVik.Runtime.Attributes;
using SharpDX;

namespace SeldaVik.Graphics.Direct3D11.Flex
{
    /// <summary>
    /// User-facing solver inputs. The distance fields are factors rather than absolute distances,
    /// and fields without Default start at 0.
    /// </summary>
    [Metadata("flt.library.graphics.direct3d11.flex.settings", "SimulationSettings", "Flex", SubCategory = "", Author = "daldetro", Help = "")]
    [Join]
    public struct SimulationSettings
    {
        /// <summary>
        /// a higher number means stiffer stacks and less jitter. 4-5 is usually a good value.
        /// </summary>
        [Default(5)]
        public int numIterations;

        /// <summary>
        /// No default is declared, so gravity starts at zero and particles do not fall unless it is
        /// set.
        /// </summary>
        public Vector3 gravity;

        /// <summary>
        /// to limit max particle velocity, motion for a particle with position x and velocity v integrates the position directly above by clamping v.
        /// </summary>
        [Default(100000.0f)]
        public float maxSpeed;

        /// <summary>
        /// to limit max particle acceleration
        /// </summary>
        [Default(1000.0f)]
        public float maxAcceleration;
        
        /// <summary>
        /// maximum interaction radius for particles
        /// </summary>
        [Default(0.5f)]
        public float radius;

        /// <summary>
        /// distance non-fluid particles attempt to maintain from each other, must be in the range (0, restDistance]
        /// </summary>
        [Default(1.0f)]
        public float solidRestDistanceFactor;

        /// <summary>
        /// distance fluid particles are spaced at, must be in the range (0, radius/2]
        /// </summary>
        [Default(1.0f)]
        public float fluidRestDistanceFactor;

        /// <summary>
        /// particles with acceleration and velocity below this threshold will be put to sleep.
        /// </summary>
        [Default(0.0f)]
        public float sleepThreshold;

        /// <summary>
        /// initial friction for collisions between shapes and particles
        /// </summary>
        public float dynamicFriction;
        /// <summary>
        /// No default is declared, so static friction is 0.
        /// </summary>
        public float staticFriction;

        /// <summary>
        /// collisions between particles
        /// </summary>
        [Default(0.0025f)]
        public float particleFriction;

        /// <summary>
        /// collisions are modeled as inelastic i.e. each particle loses velocity proportional to velocity in the contact direction. These properties are used to re-introduce restitution (0.0 is inelastic, 1.0 is elastic).
        /// </summary>
        public float restitution;

        /// <summary>
        /// specifies how strongly particles stick to surfaces they hit, default 0.0, range [0.0, +inf]
        /// </summary>
        public float adhesion;

        /// <summary>
        /// distance particles must be from a triangle to collide
        /// </summary>
        [Default(0.01f)]
        public float collisionDistance;

        /// <summary>
        /// distance particles must be from a particle to collide
        /// </summary>
        [Default(0.05f)]
        public float particleCollisionMargin;

        /// <summary>
        /// increases the radius used during contact tests with shapes
        /// </summary>
        [Default(0.05f)]
        public float shapeCollisionMargin;

        /// <summary>
        /// a value of 0.0f means that particles in contact all get the average position, a value of 1.0f
        /// means that particles will attempt to propagate position changes through the entire contact graph.
        /// </summary>
        public float shockPropagation;

        /// <summary>
        /// damps particle velocity based on how many particles they contact
        /// </summary>
        public float dissipation;

        /// <summary>
        /// viscous damping, 0.0f means no damping (free flying), this is a velocity damping that is independent of all other forces
        /// </summary>
        public float damping;

        /// <summary>
        /// Global is the default, which means relaxationFactor has no effect until Local is chosen.
        /// </summary>
        [Default(RelaxationMode.Global)]
        public RelaxationMode relaxationMode;

        /// <summary>
        /// only used when relaxation mode == local
        /// </summary>
        [Default(0.25f)]
        public float relaxationFactor;
    }
}
