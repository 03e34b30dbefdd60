/*
 * Builds spring constraints that chain consecutive particles into strands of strandResolution
 * particles, using the particles' current positions as rest lengths. This() stores enabled,
 * strandResolution and stiffness and returns Apply as a solver action. Apply reads the position
 * buffer back to the CPU, adds one spring for each neighbouring pair inside a strand, and replaces
 * the solver's springs with the result.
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
    public class FlexBuildStrandsAction : IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;

        private bool enabled = false;
        private int strandResolution = 4;
        private float stiffness = 1;

        public FlexBuildStrandsAction(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
        }

        [Metadata("flt.library.graphics.direct3d11.particles.flex.buildstrands", "Strands", "Flex", SubCategory = "Direct3D11", Author = "daldetro", Help = "")]
        [Operator(false)]
        public Action<SeldaVik.Graphics.Direct3D11.Flex.Solver, SeldaVik.Graphics.Direct3D11.Particles.ParticleBehaviourContext> This(bool enabled = true, int strandResolution = 4, float stiffness = 1f)
        {
            this.strandResolution = strandResolution;
            this.enabled = enabled;
            this.stiffness = stiffness;
            return Apply;
        }


        private void Apply(SeldaVik.Graphics.Direct3D11.Flex.Solver solver, SeldaVik.Graphics.Direct3D11.Particles.ParticleBehaviourContext behaviourContext)
        {
            if (enabled)
            {
                SharpDX.Direct3D11.Buffer buffer = behaviourContext.ResourceBinder.DataStore.GetReadView(ParticleAttribute.Position).ParentBuffer;

                // The position attribute buffer is copied to the CPU on every call, so the rest
                // lengths match the positions at the moment Apply runs.
                Vector3[] data = graphicsDevice.GraphicsContext.ReadbackPipeline.ReadBufferDebug<Vector3>(buffer);

                uint emitCount = behaviourContext.CountHandler.GetEmitData(graphicsDevice.GraphicsContext).EmitCount;
                List<float> restLengths = new List<float>();
                List<int> indices = new List<int>();
                List<float> stiffnesses = new List<float>();

				// Only whole strands count: emitCount 10 with strandResolution 4 gives 2 strands,
				// and particles 8 and 9 get no springs. A resolution of 0 or less gives no
				// strands.
				int numX = strandResolution > 0 ? (int)emitCount / strandResolution : 0;

				for (int i = 0; i < numX; i++)
                {
					// A strand of n particles gets n - 1 springs, so strand 1 at resolution 4
					// links the pairs 4-5, 5-6 and 6-7.
					for (int j = 0; j < strandResolution - 1; j++)
					{

						int index0 = (i * strandResolution) + j;
						int index1 = index0 + 1;

						Vector3 v1 = data[index0];
						Vector3 v2 = data[index1];

						indices.Add(index0);
						indices.Add(index1);
						restLengths.Add(Vector3.Distance(v1, v2));
						stiffnesses.Add(stiffness);
					}
				}
				// indices is a flat list of pairs, so it holds twice as many entries as
				// restLengths and stiffnesses. With no strands the solver still receives empty
				// arrays.
				solver.SetSprings(indices.ToArray(), restLengths.ToArray(), stiffnesses.ToArray());
            }
        }

        public void Dispose()
        {

        }


    }
}
