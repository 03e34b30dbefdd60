/*
 * Wraps box and plane particle colliders as graph nodes. Each node creates its collider from the
 * graphics device once. Every This call overwrites the collider's settings with the current inputs
 * and returns that same instance, so callers always receive one shared object. The node disposes
 * the collider, so the returned reference is valid only until the node is disposed.
 */
using System;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Particles;
using System.Runtime.InteropServices;
using SeldaVik.Core;
using SeldaVik.Core.Attributes;

namespace SeldaVik.Library.Graphics.Direct3D11.Particles
{
    [ServiceImporter]
    [ComVisible(false)]
    public class BoxColliderNode : IDisposable
    {
        BoxCollider collider;
        
        public BoxColliderNode(Direct3D11GraphicsDevice graphicsDevice)
        {
            collider = new BoxCollider(graphicsDevice);
        }

        [Metadata("flt.library.graphics.direct3d11.particles.colliders.box", "BoxCollider", "Particles.Colliders", SubCategory = "Direct3D11", Author = "daldetro", Help = "", HeaderKey = "particlecollider")]
        [Operator(false)]
        public IParticleCollider This(
            [Default(true)] bool enabled,
            BoundingBox boundingBox,
            Matrix transform,
            float restitution = 1.0f)
        {
            collider.Enabled = enabled;
            collider.Box = boundingBox;
            collider.Transform = transform;
            collider.Restitution = restitution;
            return collider;
        }

        public void Dispose()
        {
            collider.Dispose();
        }
    }

    [ServiceImporter]
    [ComVisible(false)]
    public class PlaneColliderNode : IDisposable
    {
        PlaneCollider collider;

        public PlaneColliderNode(Direct3D11GraphicsDevice graphicsDevice)
        {
            collider = new PlaneCollider(graphicsDevice);
        }

        [Metadata("flt.library.graphics.direct3d11.particles.colliders.plane", "PlaneCollider", "Particles.Colliders", SubCategory = "Direct3D11", Author = "daldetro", Help = "", HeaderKey = "particlecollider")]
        [Operator(false)]
        public IParticleCollider This(
            [Default(true)] bool enabled,
            Plane plane,
            float restitution = 1.0f)
        {
            collider.Enabled = enabled;
            collider.Plane = plane;
            collider.Restitution = restitution;
            return collider;
        }

        public void Dispose()
        {
            collider.Dispose();
        }
    }
}
