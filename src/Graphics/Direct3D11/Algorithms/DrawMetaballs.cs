/*
 * Fills a 3D texture on the GPU with a field computed from a structured buffer of metaballs. The
 * constructor gets a shader collection from the factory and creates a dynamic constant buffer.
 * Apply uploads the grid's reciprocal size and the ball count, picks the cubic or the blob compute
 * shader, binds its inputs at slot 0 and dispatches over the volume. Dispose frees the constant
 * buffer and hands the collection back to the factory.
 */
using SharpDX;
using SharpDX.Direct3D11;
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11.Algorithms
{
    // Draws a distance field from a list of metaballs
    // <param name="metaballsCount">the number of metaballs in the list, use metaballBuffer.SetData(balls);</param>

    [ComVisible(false)]
    public class DrawMetaballs : IDisposable
    {
        // Group size is always 4x4x4 scanlines
        // Insides of the threads we loop over all pixels (each pixel = 1 scanline)
        const int Group_Size = 4;

        Direct3D11GraphicsDevice graphicsDevice;
        DrawMetaballsShaders shaders;
        DynamicConstantBuffer constantBuffer;

        /// <summary>
        /// Sequential layout keeps the field order of the shader's constant buffer, and a Vector3
        /// followed by an int fills exactly 16 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct cbuffer
        {
            public Vector3 InverseGridSize;
            public int MetaballCount;
        } 
        cbuffer cb;

        public DrawMetaballs(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<DrawMetaballsShaders>(Core.Graphics.SchaderCollectionStorage.Default);
            this.constantBuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cbuffer>();
        }

        public void Apply(Direct3D11GraphicsContext graphicsContext, StructuredBufferReadView metaballBuffer, int metaballsCount, Texture3dUnorderedView writeView, bool attachView, bool cubic)
        {
            // Stores one reciprocal per axis. For example, a 64x32x16 volume gives (0.015625,
            // 0.03125, 0.0625).
            cb.InverseGridSize = new Vector3(1.0f / writeView.Size.X, 1.0f / writeView.Size.Y, 1.0f / writeView.Size.Z);
            cb.MetaballCount = metaballsCount;
            // The constant buffer is rewritten on every Apply, so it always carries this call's
            // size and count.
            graphicsContext.WriteConstantBuffer(constantBuffer, ref cb);

            if (cubic)
                graphicsContext.SetComputeState( this.shaders.Cubic());
            else
                graphicsContext.SetComputeState( this.shaders.Blob());

            graphicsContext.ResourceBindings.AttachConstantBuffer(constantBuffer, 0, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.AttachBufferReadView(metaballBuffer, 0, ResourceBindingStageFlags.Compute);
            // When attachView is false, the write view must already be bound at compute slot 0,
            // and writeView is used only for its size.
            if (attachView)
                graphicsContext.ResourceBindings.AttachComputeTextureWriteView(writeView, 0);

            // Passes the voxel size of writeView together with the fixed 4x4x4 group size, so that
            // size sets how far the dispatch reaches.
            graphicsContext.DispatchXYZ(writeView.Size, new Int3(Group_Size, Group_Size, Group_Size));


            // Only the read view, and the write view when this call attached it, are detached,
            // while the constant buffer stays bound at slot 0.
            graphicsContext.ResourceBindings.DetachResourceReadView(0, ResourceBindingStageFlags.Compute);
            if (attachView)
                graphicsContext.ResourceBindings.DetachComputeResourceWriteView(0);
        }

        public void Dispose()
        {
            Core.Utilities.SafeDispose(ref constantBuffer);
            // The collection is released rather than disposed because it came from the factory's
            // CreateShaderCollection.
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
        }
    }
}
