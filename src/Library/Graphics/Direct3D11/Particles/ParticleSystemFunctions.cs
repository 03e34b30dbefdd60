/*
 * Static helper nodes for a particle system. They hand out its attribute buffers, its dispatcher
 * for emitted particles and its collision buffer. They group behaviours under a selector and split
 * collision structs into separate outputs. Each accessor returns null instead of throwing when no
 * particle system is given.
 */
using System.Collections.Generic;
using SeldaVik.Core;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Particles;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Graphics.Direct3D11.Particles
{
    [FunctionLibrary("Particles")]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class ParticleSystemFunctions
    {
        [Metadata("flt.library.graphics.direct3d11.particles.getbufferview", "GetBufferView", "Particles", SubCategory = "Direct3D11", Author = "daldetro", Help = "")]
        [Operator(false)]
        public static StructuredBufferReadView GetBuffer(ParticleReader particleSystem, ParticleAttribute attribute = ParticleAttribute.Position) {
            // HasAttribute is checked first, so asking for an attribute the system does not carry
            // returns null. Position is the default attribute.
            if (particleSystem != null && particleSystem.HasAttribute(attribute)) {
                return particleSystem.GetReadView(attribute);
            }
            return null;
        }

        [Metadata("flt.library.graphics.direct3d11.particles.getdispatcher", "GetDispatcher", "Particles", SubCategory = "Direct3D11", Author = "daldetro", Help = "")]
        [Operator(false)]
        public static Dispatcher GetDispatcher(ParticleReader particleSystem) {
            if (particleSystem != null) {
                // Delegates to the system's count handler and returns its dispatcher for emitted
                // particles as is.
                return particleSystem.CountHandler.GetDispatcherForEmitted();
            }
            return null;
        }

        [Metadata("flt.library.graphics.direct3d11.particles.selection", "Selection", "Particles", SubCategory = "Direct3D11", Author = "daldetro", Help = "")]
        [Operator(false)]
        public static ParticleBehaviourWithSelection Selection(IParticleSelector selector, [DataCollector] IReadOnlyList<IParticleBehaviour> behaviours) {
            // Builds a new wrapper on every call that pairs the selector with the collected
            // behaviours. Neither input is checked for null.
            var selection = new ParticleBehaviourWithSelection();
            selection.Selection = selector;
            selection.Behaviours = behaviours;
            return selection;
        }

        [Metadata("flt.library.graphics.direct3d11.particles.getcollisioninfo", "GetCollisionInfo", "Particles", SubCategory = "Direct3D11", Author = "daldetro", Help = "")]
        [Operator(false)]
        public static StructuredBufferReadView GetCollisionInfo(ParticleReader particleSystem) {
            if (particleSystem != null) {
                return particleSystem.GetCollisionInfo();
            }
            return null;
        }

        /// <summary>
        /// Overloads the name GetCollisionInfo but takes one collider info struct instead of a
        /// particle system. It copies the struct's distance, normal and restitution straight to the
        /// outputs.
        /// </summary>
        [Metadata("flt.library.graphics.direct3d11.particles.unpackcollision", "Split", "CollisionInfo", SubCategory = "Direct3D11", Author = "daldetro", Help = "")]
        [Operator(false)]
        [Slicewise(false)]
        public static void GetCollisionInfo(colliderInfoInternal ci, out float distance, out SharpDX.Vector3 normal, out float restitution) {
            distance = ci.distanceToCollider;
            normal = ci.colliderNormal;
            restitution = ci.colliderRestitution;
        }

        /// <summary>
        /// Copies the collision data fields out. collisionCount is cast to int, collisionReflection
        /// is output as collisionVector, and hasCollided keeps its integer form.
        /// </summary>
        [Metadata("flt.library.graphics.direct3d11.particles.unpackcollisiondata", "Split", "CollisionData", SubCategory = "Direct3D11", Author = "daldetro", Help = "")]
        [Operator(false)]
        [Slicewise(false)]
        public static void GetCollisionData(CollisionDataInternal ci, out int collisionCount, out SharpDX.Vector3 collisionPosition, out int hasCollided, out SharpDX.Vector3 collisionVector) {
            collisionCount = (int)ci.collisionCount;
            collisionPosition = ci.collisionPosition;
            collisionVector = ci.collisionReflection;
            hasCollided = ci.hasCollided;
        }
    }
}
