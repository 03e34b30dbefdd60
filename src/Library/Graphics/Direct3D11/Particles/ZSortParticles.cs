/*
 * Sorts particles by depth from a camera on the GPU and returns a buffer of sorted indices. A
 * ZKeyBuilder writes one key per emitted particle, from its position and the camera view matrix,
 * into the sorter's key buffer. SortKeyValuePair then sorts that many keys. The key builder and
 * sort shaders live as long as this object, while the sorter is rebuilt when the particle capacity
 * changes.
 */
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Algorithms;
using SeldaVik.Graphics.Direct3D11.Particles;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Graphics.Direct3D11.Particles
{
    [ServiceImporter]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class ZSortParticles : System.IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private ZKeyBuilder keyBuilder;
        private SortShaders sortShaders;
        private SortKeyValuePair sorter;

        public ZSortParticles(Direct3D11GraphicsDevice graphicsDevice) {
            this.graphicsDevice = graphicsDevice;
            keyBuilder = new ZKeyBuilder(graphicsDevice);
            sortShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<SortShaders>(SchaderCollectionStorage.Default);
        }

        public void Dispose() {
            Utilities.SafeDispose(ref keyBuilder);
            Utilities.SafeDispose(ref sorter);
            // The shader collection came from the factory, so it is handed back to the factory
            // instead of being disposed.
            graphicsDevice.ShaderCollectionFactory.Release(sortShaders);
        }

        [Metadata("flt.library.graphics.direct3d11.particles.zsort", "ZSort", "Particles", SubCategory = "Direct3D11", Author = "daldetro", Help = "")]
        [Operator(false)]
        public StructuredBufferReadView This(ParticleReader particleSystem, Camera camera, bool backToFront = true) {
            if (particleSystem == null) {
                return null;
            }

            // A sorter sized for another capacity is replaced. For example, this happens when the
            // system's property count changes from 1000 to 2000.
            if (sorter != null && sorter.SortedIndexBuffer.ElementCount != particleSystem.Properties.Count) {
                sorter.Dispose();
                sorter = null;
            }

            if (sorter == null) {
                sorter = new SortKeyValuePair(graphicsDevice, sortShaders, particleSystem.Properties.Count);
            }

            // With no camera, a default Camera is used, and its view matrix decides the ordering.
            var cam = camera ?? new Camera();
            var emitCount = (int)particleSystem.GetEmitData(graphicsDevice.GraphicsContext).EmitCount;
            // Only the emitted particles are keyed and sorted, not the whole capacity. Both calls
            // receive !backToFront, so the default of true passes false to them.
            keyBuilder.BuildTable(graphicsDevice.GraphicsContext, particleSystem.GetReadView(ParticleAttribute.Position), cam.ViewMatrix, sorter.WriteKeyBuffer, emitCount, !backToFront);
            sorter.Sort(graphicsDevice.GraphicsContext, emitCount, !backToFront);

            return sorter.SortedIndexBuffer;
        }
    }
}
