/*
 * Links emitted particles in runs of four with three springs per run, and measures each rest
 * length from the particles' current positions. This() stores the enabled flag, springGridCount
 * and stiffness and returns Apply as a solver action. Apply reads the positions back to the CPU,
 * builds flat index pairs with matching rest lengths and stiffnesses, and replaces the solver's
 * springs with them.
 */
using System;
using System.Collections.Generic;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Flex;
using SeldaVik.Graphics.Direct3D11.Particles;
using SeldaVik.Runtime.Attributes;
using SharpDX.Direct3D11;
using SharpDX;


namespace SeldaVik.Library.Graphics.Direct3D11.Flex
{
    [ServiceImporter]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class FlexGridSpringBuildAction : IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;

        private bool enabled = false;
        private int springGridCount = 4;
        private float stiffness = 1;

        public FlexGridSpringBuildAction(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
        }

        [Metadata("flt.library.graphics.direct3d11.particles.flex.buildgridsprings", "SpringGrid", "Flex", SubCategory = "Direct3D11", Author = "daldetro", Help = "")]
        [Operator(false)]
        public Action<SeldaVik.Graphics.Direct3D11.Flex.Solver, SeldaVik.Graphics.Direct3D11.Particles.ParticleBehaviourContext> This(bool enabled = true, int springGridCount = 4, float stiffness = 1f)
        {
            this.springGridCount = springGridCount;
            this.enabled = enabled;
            this.stiffness = stiffness;
            return Apply;
        }


        private void Apply(SeldaVik.Graphics.Direct3D11.Flex.Solver solver, SeldaVik.Graphics.Direct3D11.Particles.ParticleBehaviourContext behaviourContext)
        {
            if (enabled)
            {
                SharpDX.Direct3D11.Buffer buffer = behaviourContext.ResourceBinder.DataStore.GetReadView(SeldaVik.Graphics.Direct3D11.Particles.ParticleAttribute.Position).ParentBuffer;

                // The position attribute buffer is read back to the CPU each time Apply runs, so
                // the rest lengths reflect the positions at that moment.
                Vector3[] data = graphicsDevice.GraphicsContext.ReadbackPipeline.ReadBufferDebug<Vector3>(buffer);

                int emitCount = (int)behaviourContext.CountHandler.GetEmitData(graphicsDevice.GraphicsContext).EmitCount;
                List<float> restLengths = new List<float>();
                List<int> indices = new List<int>();
                List<float> stiffnesses = new List<float>();

                // Makes emitCount / 4 groups. Each group chains particles 4i to 4i+3
                // with three springs. For example, emitCount 16 gives 4
                // groups and 12 springs.
                for (int i = 0; i < emitCount / 4; i++)
                {
                    // Each run reads its four positions once. A remainder smaller than four gets
                    // no springs: emitCount 18 covers particles 0 to 15, which leaves particles 16
                    // and 17 unlinked.
                    Vector3 v1 = data[i * 4];
                    Vector3 v2 = data[(i * 4) + 1];
                    Vector3 v3 = data[(i * 4) + 2];
                    Vector3 v4 = data[(i * 4) + 3];

                    indices.Add(i * 4);
                    indices.Add((i * 4) + 1);
					// The rest length is the current distance, so the spring holds the pair at its
					// present spacing. Every spring gets the same stiffness value.
					restLengths.Add(Vector3.Distance(v1, v2));
					stiffnesses.Add(stiffness);

                    indices.Add((i * 4) + 1);
                    indices.Add((i * 4) + 2);
					restLengths.Add(Vector3.Distance(v2, v3));
					stiffnesses.Add(stiffness);

                    indices.Add((i * 4) + 2);
                    indices.Add((i * 4) + 3);
                    restLengths.Add(Vector3.Distance(v3, v4));
                    stiffnesses.Add(stiffness);
                }

                // Each spring adds two entries to indices and one each to restLengths and
                // stiffnesses, which keeps the array lengths at 2:1:1. With fewer than four
                // emitted particles, the solver receives empty arrays.
                solver.SetSprings(indices.ToArray(), restLengths.ToArray(), stiffnesses.ToArray());
            }
        }

        public void Dispose()
        {

        }


    }
}
