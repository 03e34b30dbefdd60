/*
 * Copies values from the settings objects into a FlexParams passed by reference, one extension
 * method per settings group. Cloth, fluid, fluid-render and core simulation settings can be
 * applied together through the FlexSettings overload, while diffuse settings have their own method
 * that must be called separately. Each method overwrites only the FlexParams fields it names and
 * leaves the rest untouched.
 */
using SeldaVik.Graphics.Direct3D11.Flex.Interop;

namespace SeldaVik.Graphics.Direct3D11.Flex
{
    public static class SimulationSettingsExtensions
    {
        /// <summary>
        /// Sets only wind, drag and lift.
        /// </summary>
        public static void Apply(this ClothSimulationSettings clothSettings, ref FlexParams p)
        {
            p.wind = clothSettings.Wind;
            p.drag = clothSettings.Drag;
            p.lift = clothSettings.Lift;
        }

        /// <summary>
        /// Sets only the anisotropy range, anisotropy scale and smoothing.
        /// </summary>
        public static void Apply(this FluidRenderSettings fluidRenderSettings, ref FlexParams p)
        {
            p.anisotropyMax = fluidRenderSettings.anisotropyMax;
            p.anisotropyMin = fluidRenderSettings.anisotropyMin;
            p.anisotropyScale = fluidRenderSettings.anisotropyScale;
            p.smoothing = fluidRenderSettings.smoothing;
        }

        /// <summary>
        /// Sets fluid cohesion, surface tension, viscosity, vorticity, solid pressure, free-surface
        /// drag and buoyancy.
        /// </summary>
        public static void Apply(this FluidSimulationSettings fluidSettings, ref FlexParams p)
        {
            p.cohesion = fluidSettings.cohesion;
            p.surfaceTension = fluidSettings.surfaceTension;

            p.viscosity = fluidSettings.viscosity;
            p.vorticityConfinement = fluidSettings.vorticityConfinement;
            p.solidPressure = fluidSettings.solidPressure;

            p.freeSurfaceDrag = fluidSettings.freeSurfaceDrag;
            p.buoyancy = fluidSettings.buoyancy;
        }

        public static void Apply(this SimulationSettings simulationSettings, ref FlexParams p)
        {
            // Most fields are copied directly; only the two rest distances are derived from
            // radius.
            p.numIterations = simulationSettings.numIterations;
            p.gravity = simulationSettings.gravity;

            //radius must be worked out first
            p.radius = simulationSettings.radius;

            //these are relative to radius so we can have them set them once
            p.solidRestDistance = p.radius * simulationSettings.solidRestDistanceFactor;
            // For example, a radius of 0.1 with factors of 0.5 and 0.55 gives rest distances of
            // 0.05 and 0.055.
            p.fluidRestDistance = p.radius * simulationSettings.fluidRestDistanceFactor;

            p.sleepThreshold = simulationSettings.sleepThreshold;
            p.dynamicFriction = simulationSettings.dynamicFriction;
            p.staticFriction = simulationSettings.staticFriction;
            p.particleFriction = simulationSettings.particleFriction;
            p.restitution = simulationSettings.restitution;
            p.adhesion = simulationSettings.adhesion;
            p.collisionDistance = simulationSettings.collisionDistance;

            p.particleCollisionMargin = simulationSettings.particleCollisionMargin;
            p.shapeCollisionMargin = simulationSettings.shapeCollisionMargin;
            p.shockPropagation = simulationSettings.shockPropagation;
            p.dissipation = simulationSettings.dissipation;

            p.damping = simulationSettings.damping;
            p.relaxationMode = simulationSettings.relaxationMode;
            p.relaxationFactor = simulationSettings.relaxationFactor;

            p.maxSpeed = simulationSettings.maxSpeed;
            p.maxAcceleration = simulationSettings.maxAcceleration;           
        }

        /// <summary>
        /// The four groups set disjoint fields, so their order does not affect the result; diffuse
        /// settings are not included here.
        /// </summary>
        public static void Apply(this FlexSettings flexSettings, ref FlexParams p)
        {
            flexSettings.Cloth.Apply(ref p);
            flexSettings.Fluid.Apply(ref p);
            flexSettings.FluidRender.Apply(ref p);
            flexSettings.Simulation.Apply(ref p);
        }

        /// <summary>
        /// Not called by the FlexSettings overload, so it has to be applied on its own.
        /// </summary>
        public static void Apply(this DiffuseSimulationSettings settings, ref FlexParams p)
        {
            p.diffuseBallistic = settings.diffuseBallistic;
            p.diffuseBuoyancy = settings.diffuseBuoyancy;
            p.diffuseDrag = settings.diffuseDrag;
            p.diffuseLifetime = settings.diffuseLifetime;

            p.diffuseThreshold = settings.diffuseThreshold;
        }
    }
}
