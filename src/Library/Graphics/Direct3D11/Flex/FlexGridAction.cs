/*
 * Adds box-shaped particle grids to a Flex environment host when the solver runs its init actions.
 * This stores its inputs in fields and returns the private Apply method as a delegate. The solver
 * later invokes the delegate on its host, and Apply calls the grid generator once per transform
 * slice with three separate dimensions.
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
    public class FlexGridAction : IDisposable
    {
        SeldaVik.Graphics.Direct3D11.Direct3D11GraphicsDevice graphicsDevice = null;
        Spread<Matrix> transforms = null;
        Vector3 lower;
        int dimx;
        int dimy;
        int dimz;
        float radius;
        Vector3 velocity;
        float invMass;
        bool rigid;
        float rigidStiffness;
        float jitter = 0.005f;
        bool enabled;
        bool incrementGroup;

        public FlexGridAction(SeldaVik.Graphics.Direct3D11.Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
        }

        [Metadata("flt.library.graphics.direct3d11.particles.flex.grid", "Grid", "Flex", SubCategory = "Direct3D11", Author = "daldetro", Help = "")]
        [Operator(false)]
        public Action<FlexEnvironmentHost> This
        (
            Spread<Matrix> transforms
            , Vector3 lower
            , Vector3 velocity
            , int dimx = 5
            , int dimy = 5
            , int dimz = 5
            , float radius = 0.05f
            , float invMass =1f
            , bool rigid = false
            , float rigidStiffness = 1f
            , float jitter = 0.005f
            , bool incrementGroup = true
            , bool enabled = true
        )
        {
            // Every call overwrites these fields. The returned delegate reads them only when the
            // solver invokes it, so the last call before that invocation decides what is
            // generated.
            this.transforms = transforms;
            this.lower = lower;
            this.velocity = velocity;
            this.dimx = dimx;
            this.dimy = dimy;
            this.dimz = dimz;
            this.radius = radius;
            this.invMass = invMass;
            this.rigid = rigid;
            this.rigidStiffness = rigidStiffness;
            this.jitter = jitter;
            this.incrementGroup = incrementGroup;
            this.enabled = enabled;
            return Apply;
        }

        void Apply(FlexEnvironmentHost host)
        {
            // Disabling leaves the delegate callable but makes it a no-op for the host.
            if (this.enabled == true)
            {
                // One grid is generated per transform slice, and every slice shares lower, dimx,
                // dimy, dimz and the other settings. An empty transforms spread adds nothing.
                for (int i = 0; i < this.transforms.SliceCount; i++)
                {
                    // dimx, dimy and dimz are passed separately, so the three axes can differ, for
                    // example 5 by 2 by 8, unlike the single dim of the circle and sphere actions.
                    Generators.CreateParticleGrid(host, this.transforms[i], this.lower, this.dimx, this.dimy, this.dimz, this.radius, this.velocity, this.invMass, this.rigid, this.rigidStiffness, this.jitter);
                    // When incrementGroup is set, NewGroupIndex is called after each slice,
                    // including the last. When it is cleared, no call is made between slices.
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
