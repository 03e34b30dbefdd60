using System;
using System.Runtime.InteropServices;
using SharpDX;

namespace SeldaVik.Graphics.Direct3D11.Flex.Interop
{
    /// <summary>
    /// Sequential layout passed directly to native code. Field order, types and count must match
    /// the native params struct exactly, or every field after the first mismatch is read wrongly.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct FlexParams
    {
        /// <summary>
        /// number of solver iterations to perform per-substep
        /// </summary>
        public int numIterations;

        /// <summary>
        /// constant acceleration applied to all particles
        /// </summary>
        public Vector3 gravity;

        /// <summary>
        /// maximum radius that will ever be used for anisotropy rendering
        /// </summary>
        public float radius;

        /// <summary>
        /// constraint radius for particle/particle contacts, distance will be maintained between particles that fall within the fluid radius
        /// </summary>
        public float solidRestDistance;

        /// <summary>
        /// particles attempt to maintain this radius, particles closer will cause a repulsive contact (soft), friction is applied between fluid particles
        /// </summary>
        public float fluidRestDistance;

        /// <summary>
        /// Friction for particle/shape contacts.
        /// </summary>
        public float dynamicFriction;
        public float staticFriction;

        /// <summary>
        /// friction for particle/particle and static friction for particle/static (shape or triangle) contacts
        /// </summary>
        public float particleFriction;

        /// <summary>
        /// collisions are modeled as inelastic i.e. every particle loses velocity proportional to velocity in the contact direction, these properties are used to re-introduce restitution (0.0 is inelastic, 1.0 is elastic)
        /// </summary>
        public float restitution;

        /// <summary>
        /// specifies how strongly particles stick to surfaces they hit, default 0.0, range [0.0, +inf]
        /// </summary>
        public float adhesion;

        /// <summary>
        /// particles with acceleration and velocity below this threshold will be put to sleep
        /// </summary>
        public float sleepThreshold;

        /// <summary>
        /// clamp velocity to improve stability with extreme fast moving objects
        /// </summary>
        public float maxSpeed;

        /// <summary>
        /// Limit on particle acceleration, used to improve stability.
        /// </summary>
        public float maxAcceleration;

        /// <summary>
        /// a value of 0.0f means that particles in contact all get the average position, a value of 1.0f
        /// means that particles will attempt to propagate position changes through the entire contact graph.
        /// </summary>
        public float shockPropagation;

        /// <summary>
        /// a velocity damping that is only applied to particles that are in contact with fluid (basically a localized viscosity)
        /// </summary>
        public float dissipation;

        /// <summary>
        /// viscous damping, 0.0f means no damping (free flying), this is a velocity damping that is independent of all other forces
        /// </summary>
        public float damping;

        /// <summary>
        /// Wind, drag and lift are the cloth aerodynamic inputs, taken from
        /// ClothSimulationSettings.
        /// </summary>
        public Vector3 wind;

        /// <summary>
        /// Drag and lift act on cloth triangles relative to the wind.
        /// </summary>
        public float drag;
        public float lift;
        public float cohesion;
        public float surfaceTension;
        public float viscosity;

        /// <summary>
        /// Fluid and anisotropy values, taken from FluidSimulationSettings and FluidRenderSettings.
        /// </summary>
        public float vorticityConfinement;
        public float anisotropyScale;
        public float anisotropyMin;
        public float anisotropyMax;
        public float smoothing;

        /// <summary>
        /// Fluid pressure, surface drag and buoyancy inputs.
        /// </summary>
        public float solidPressure;
        public float freeSurfaceDrag;
        public float buoyancy; 

        /// <summary>
        /// controls how many diffuse particles are generated per-second
        /// </summary>
        public float diffuseThreshold;

        /// <summary>
        /// whether diffuse particles have buoyancy, set to 1.0f to enable
        /// </summary>
        public float diffuseBuoyancy;
        /// <summary>
        /// how strongly diffuse particles move to their velocity
        /// </summary>
        public float diffuseDrag;

        /// <summary>
        /// number of neighbors below which diffuse particles are considered ballistic
        /// </summary>
        public int diffuseBallistic;
        /// <summary>
        /// Lifetime of diffuse particles.
        /// </summary>
        public float diffuseLifetime;

        /// <summary>
        /// distance threshold at which contacts are generated
        /// </summary>
        public float collisionDistance;

        /// <summary>
        /// increases the radius used during neighbor finding, this is useful if particles are expected to move significantly during a single step to ensure contacts aren't missed on subsequent iterations
        /// </summary>
        public float particleCollisionMargin;

        /// <summary>
        /// increases the radius used during contact tests with shapes
        /// </summary>
        public float shapeCollisionMargin;

        /// <summary>
        /// collision planes in format (a, b, c, d) with ax + by + cz + d = 0
        /// </summary>
        public Plane mPlane0, mPlane1, mPlane2, mPlane3;
        /// <summary>
        /// Eight fixed plane fields stand in for a fixed-size native array. Only the first
        /// mNumPlanes of them are used.
        /// </summary>
        public Plane mPlane4, mPlane5, mPlane6, mPlane7;

        /// <summary>
        /// Number of planes in use, in the range 0 to 8.
        /// </summary>
        public int mNumPlanes;

        public RelaxationMode relaxationMode;
        /// <summary>
        /// only used with local relaxation mode
        /// </summary>
        public float relaxationFactor;
    }

    /// <summary>
    /// Packs the particle group, phase flags and shape channels into one int. Example: group 5 |
    /// SelfCollide | Fluid = 0x500005.
    /// </summary>
    [Flags]
    public enum FlexPhase
    {
        None = 0,

        /// <summary>
        /// The low 20 bits hold the group index.
        /// </summary>
        GroupMask = 0xFFFFF, 
        /// <summary>
        /// Bits 20 to 23 hold the phase flags.
        /// </summary>
        PhaseFlagsMask = 0xF00000,
        /// <summary>
        /// Bits 24 to 30 select which shape channels the particle collides with. Bit 31 is left
        /// clear so the value stays positive.
        /// </summary>
        PhaseShapeChannelMask = 0x7F000000,

        /// <summary>
        /// Self-collision between particles of the same group.
        /// </summary>
        SelfCollide = 1 << 20,
        SelfCollideFilter = 1 << 21,
        Fluid = 1 << 22,
        Unused = 1 << 23,

        /// <summary>
        /// Each channel bit must also be set on a shape for the particle and shape to collide.
        /// </summary>
        Channel0 = 1 << 24,
        Channel1 = 1 << 25,
        Channel2 = 1 << 26,
        Channel3 = 1 << 27,
        Channel4 = 1 << 28,
        Channel5 = 1 << 29,
        Channel6 = 1 << 30
        
    }
}
