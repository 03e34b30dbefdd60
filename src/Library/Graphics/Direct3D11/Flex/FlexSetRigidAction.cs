/*
 * A graph node that returns a delegate which, when run with a solver and a FlexEnvironmentHost,
 * sets one rigid body's position and orientation through the host's rigid-body host. This only
 * stores the inputs; the pose change happens when the delegate is invoked.
 */
using System;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Graphics.Direct3D11;
using SharpDX;
using SeldaVik.Graphics.Direct3D11.Flex;

namespace SeldaVik.Library.Graphics.Direct3D11.Flex
{
    [ServiceImporter]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class FlexSetRigidAction : IDisposable
    {
        SeldaVik.Graphics.Direct3D11.Direct3D11GraphicsDevice graphicsDevice;

        int index;
        Vector3 position;
        Quaternion orientation;
        bool enabled;

        public FlexSetRigidAction(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
        }

        [Metadata("flt.library.graphics.direct3d11.particles.flex.rigidpose", "SetRigid", "Flex",
                  SubCategory = "Direct3D11", Author = "daldetro", Help = "")]
        [Operator(false)]
        public Action<Solver, FlexEnvironmentHost> This(
            int index,
            Vector3 position,
            Quaternion orientation,
            bool enabled = true)
        {
            // The inputs are stored in fields, and the returned delegate is bound to this
            // instance. It therefore applies the values from the latest call to This at the time
            // it runs, not the values from when it was returned.
            this.index = index;
            this.position = position;
            this.orientation = orientation;
            this.enabled = enabled;
            return Apply;
        }

        void Apply(Solver solver, FlexEnvironmentHost host)
        {
            // When disabled, the delegate does nothing; index is passed on unchecked.
            if (enabled)
                host.rigidBodyHost.SetRigidPose(solver, index, position, orientation);
        }

        public void Dispose()
        {
        }
    }
}
