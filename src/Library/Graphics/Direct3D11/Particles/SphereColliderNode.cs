/*
 * Wraps a SphereCollider as a node. This sets the collider's enabled flag, bounding sphere and
 * restitution and returns the same collider on each call, and Dispose releases it.
 */
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Particles;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using System.Runtime.InteropServices;

namespace SeldaVik.Library.Graphics.Direct3D11.Particles
{
    [ServiceImporter]
    [ComVisible(false)]
    public class SphereColliderNode : System.IDisposable
    {
        private SphereCollider collider;

        public SphereColliderNode(Direct3D11GraphicsDevice graphicsDevice)
        {
            collider = new SphereCollider(graphicsDevice);
        }

        [Metadata("flt.library.graphics.direct3d11.particles.colliders.sphere", "SphereCollider", "Particles.Colliders", SubCategory = "Direct3D11", Author = "devauthor", Help = "", HeaderKey = "particlecollider")]
        [Operator(false)]
        public IParticleCollider This([Default(true)] bool enabled, BoundingSphere boundingSphere, float restitution = 1.0f)
        {
            collider.Enabled = enabled;
            // The sphere is replaced whole on every call.
            collider.Sphere = boundingSphere;
            collider.Restitution = restitution;
            return collider;
        }

        public void Dispose()
        {
            collider.Dispose();
        }
    }
}
