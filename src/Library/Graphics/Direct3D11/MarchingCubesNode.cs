/*
 * Extracts a surface Geometry from a density volume with marching cubes. Apply sizes one
 * MarchingCubes instance to the volume, sets the density and target threshold, and enqueues its
 * Apply as a render command. It returns the instance's geometry without waiting for that command.
 */
using System;


using SeldaVik.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Algorithms;

using SeldaVik.Runtime.Attributes;


using SeldaVik.Core.Graphics;


namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class MarchingCubesNode : IDisposable
    {
        Direct3D11GraphicsDevice graphicsDevice;
        MarchingCubes marchingCubes = null;
        private MarchingCubesShaders shaders;

        public MarchingCubesNode(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null) { throw new ArgumentNullException("graphicsDevice"); }

            this.graphicsDevice = graphicsDevice;
            // The shaders are fetched from the device factory once and handed to the MarchingCubes
            // instance created next.
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<MarchingCubesShaders>(SchaderCollectionStorage.Default);
            this.marchingCubes = new MarchingCubes(this.graphicsDevice,shaders);
        }
        [Metadata("flt.library.graphics.direct3d11.generators.marchingcubes", "MarchingCubes", "Direct3D11", SubCategory = "Geometry", Author = "daldetro", Help = "")]
        [Operator(false)]
        public Geometry Apply(Texture3dReadView density, float densityTarget)
        {
            if (density != null)
            {
                // The size is taken from the input on each call, so volume resolution changes are
                // followed without recreating the node.
                marchingCubes.SetSize(density.Size);
                marchingCubes.SetTarget(density, densityTarget);
                // The method group is queued directly; the extraction runs whenever the command
                // encoder executes it, using the size and target set just above.
                this.graphicsDevice.CommandEncoder.EnqueueRenderCommandDelegate("Marching Cubes", marchingCubes.Apply);
                return marchingCubes.Geometry;
            }
            // A null density queues no work and yields no geometry.
            return null;

        }

        public void Dispose()
        {
            // The algorithm is disposed before its shaders are released back to the factory.
            Core.Utilities.SafeDispose(ref this.marchingCubes);
            this.graphicsDevice.ShaderCollectionFactory.Release(this.shaders);
        }


    }
}
