/*
 * Adds circle-shaped particle sets to a Flex environment host, but only when the solver runs its
 * init actions. This stores its inputs in fields and returns the private Apply method as a
 * delegate. When the solver invokes that delegate on its environment host, Apply generates one
 * circle per transform slice with the stored settings.
 */
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Flex;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Library.Graphics.Direct3D11.Flex
{
    [ServiceImporter]
    [ComVisible(false)]
    public class FlexCircleAction : IDisposable
    {
        SeldaVik.Graphics.Direct3D11.Direct3D11GraphicsDevice graphicsDevice = null;
        Spread<Matrix> transforms = null;
        Vector3 lower;
        int dim;
        float radius;
        Vector3 velocity;
        float invMass;
        bool rigid;
        float rigidStiffness;
        float jitter = 0.005f;
        bool enabled;
        bool incrementGroup;
        
        public FlexCircleAction(SeldaVik.Graphics.Direct3D11.Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
        }

        [Metadata("flt.library.graphics.direct3d11.particles.flex.circle", "Circle", "Flex", SubCategory = "Init", Author = "daldetro", Help = "")]
        [Operator(false)]
        public Action<FlexEnvironmentHost> This
        (
            Spread<Matrix> transforms
            , Vector3 lower
            , Vector3 velocity
            , int dim = 5
            , float radius = 0.05f
            , float invMass = 1f
            , bool rigid = false
            , float rigidStiffness = 1f
            , float jitter = 0.005f
            , bool incrementGroup = true
            , bool enabled = true
        )
        {
            // These fields are overwritten on every call. The returned delegate is bound to this
            // same instance, so it reads whatever values the most recent call stored, not the
            // values from the call that produced it.
            this.transforms = transforms;
            this.lower = lower;
            this.velocity = velocity;
            this.dim = dim;
            this.radius = radius;
            this.invMass = invMass;
            this.rigid = rigid;
            this.rigidStiffness = rigidStiffness;
            this.jitter = jitter;
            this.enabled = enabled;
            this.incrementGroup = incrementGroup;

            return Apply;
        }

        void Apply(FlexEnvironmentHost host)
        {
            // When disabled, the delegate still exists but adds nothing to the host.
            if (this.enabled == true)
            {
                // Each transform slice gets one circle, and lower, dim, radius, velocity, mass,
                // rigidity and jitter are shared by all slices. An empty transforms spread
                // produces no particles.
                for (int i = 0; i < this.transforms.SliceCount; i++)
                {
                    Generators.CreateParticleCircle(host, this.transforms[i], this.lower, this.dim, this.radius, this.velocity, this.invMass, this.rigid, this.rigidStiffness, this.jitter);
                    // With incrementGroup set, NewGroupIndex is called after every slice,
                    // including the last, so each following slice is generated after a separate
                    // call. With it cleared, no call is made between slices.
                    if (this.incrementGroup == true)
                        host.bufferHost.NewGroupIndex();
                }                
            }
        }

        #region IDisposable Members
        public void Dispose()
        {
        }
        #endregion
    }
}
