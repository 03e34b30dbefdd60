/*
 * Stores spread inputs and returns a delegate that appends the stored particles, and optionally
 * springs, to an environment host when it is invoked later. The call itself only records the
 * inputs on fields, so the host is filled with the values from the most recent call, whenever the
 * delegate runs.
 */
using System;
using System.Linq;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using SeldaVik.Graphics.Direct3D11.Flex;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Flex.Interop;
using SeldaVik.Graphics;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Core.Collections;


namespace SeldaVik.Library.Graphics.Direct3D11.Flex
{
    [ServiceImporter, System.Runtime.InteropServices.ComVisible(false)]
    public class FlexSpreadAction : IDisposable
    {

        public FlexSpreadAction(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
        }

        [Metadata("flt.library.graphics.direct3d11.particles.flex.spreadinit", "Spread", "Flex", SubCategory = "Init", Author = "daldetro", Help = "")]
        [Operator(false)]

        public Action<FlexEnvironmentHost> This(
            Spread<Vector3> particles,
            Spread<float> mass,
            Spread<Vector3> velocities,
            bool doSprings,
            Spread<int> indices,
            Spread<float> stiffness,
            bool enabled = true
            
            )
        {
            // Fields are used rather than captured locals, so a delegate handed out earlier also
            // uses the latest inputs.
            this.particles = particles;
            this.mass = mass;
            this.velocities = velocities;
            this.indices = indices;
            this.stiffness = stiffness;
            this.enabled = enabled;
            this.doSprings = doSprings;
            return this.Apply;
        }

        void Apply(FlexEnvironmentHost host)
        {
            if (enabled)
            {
                // The particle count follows particles; mass and velocities are indexed with the
                // same i.
                for (int i = 0; i < particles.SliceCount; i++)
                {
                    host.bufferHost.Append(particles[i], mass[i], velocities[i]);

                }
                if (doSprings)
                {
                    // Indices are read in pairs, with stiffness[i] for pair i. For example, 7
                    // indices give 3 springs (0–1, 2–3, 4–5) and the last index is ignored.
                    // Indices are passed unchanged along with the host's position buffer.
                    for (int i = 0; i < indices.SliceCount / 2; i++)
                    {
                        host.springHost.Append(host.bufferHost.positions, indices[i * 2], indices[i *2+1], stiffness[i]);
                    }

                }
            }
        }

        /// <summary>
        /// Holds no resources of its own, so there is nothing to release.
        /// </summary>
        public void Dispose()
        {
        }

        Direct3D11GraphicsDevice graphicsDevice;
        Spread<Vector3> particles;
        Spread<float> mass;
        Spread<Vector3> velocities;
        Spread<int> indices;
        Spread<float> stiffness;
        bool doSprings;
        bool enabled;


    }
}
