/*
 * A graph node that returns a delegate which, when run with a solver and a FlexEnvironmentHost,
 * sets the rigid-body stiffness through the host's rigid-body host. The value is applied only when
 * the delegate is invoked.
 */
using System;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Flex;
using SharpDX;

namespace SeldaVik.Library.Graphics.Direct3D11.Flex
{
    [ServiceImporter]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class FlexSetStiffnessAction : IDisposable
    {
        SeldaVik.Graphics.Direct3D11.Direct3D11GraphicsDevice graphicsDevice;

        float stiffness;
        bool enabled;

        public FlexSetStiffnessAction(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
        }

        [Metadata("flt.library.graphics.direct3d11.particles.flex.rigidstiffness", "SetRigidStiffness", "Flex",
                  SubCategory = "Direct3D11", Author = "daldetro", Help = "")]
        [Operator(false)]
        public Action<Solver, FlexEnvironmentHost> This( float rigidStiffness = 1.0f,
                                                         bool enabled = true)
        {
            // The value is stored in a field read by Apply, so a delegate returned earlier uses
            // the stiffness from the most recent call to This.
            stiffness = rigidStiffness;
            this.enabled = enabled;
            return Apply;
        }

        void Apply(Solver solver, FlexEnvironmentHost host)
        {
            // When disabled, the delegate does nothing and the stiffness the solver already has
            // stays in place.
            if (enabled)
                host.rigidBodyHost.UpdateStiffness(solver, stiffness);
        }

        public void Dispose()
        {
        }
    }
}
