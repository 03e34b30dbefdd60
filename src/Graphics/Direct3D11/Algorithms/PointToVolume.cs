/*
 * Splats a buffer of points into a 3D float volume owned by this class. Apply clears a pooled
 * render-target volume and binds the point buffer plus a constant buffer holding the transform,
 * slice count and power. The caller's drawAction then draws through the vertex-geometry-pixel
 * pipeline with additive blending, so overlapping points add up. The summed volume is then either
 * blurred into the owned volume by a compute shader or copied into it unchanged. DistanceFieldView
 * exposes the owned volume.
 */
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SharpDX;
using SharpDX.DXGI;
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11.Algorithms
{
    [ComVisible(false)]
    public class PointToVolume : IDisposable
    {
        /// <summary>
        /// This is the edge of the blur shader's thread group, so the dispatch covers volumeSize in
        /// 8x8x8 blocks.
        /// </summary>
        const int Group_Size = 8;

        Direct3D11GraphicsDevice graphicsDevice;
        SpriteToVolumeShaders shaders;
        /// <summary>
        /// The size is set once in the constructor, and the owned volume, SliceCount and every
        /// pooled target are sized from it.
        /// </summary>
        public Int3 volumeSize;
        Texture3dReadView distanceFieldView;
        Texture3dUnorderedView distanceWriteView;
        DynamicConstantBuffer constantBuffer;

        [StructLayout(LayoutKind.Sequential)]
        private struct cbuffer
        {
            public Matrix SDFTransform;
            public int SliceCount;
            public float power;
        } cbuffer cb;

        public Texture3dReadView DistanceFieldView => distanceFieldView;

        public PointToVolume(Direct3D11GraphicsDevice graphicsDevice, Int3 volumeSize)
        {
            this.graphicsDevice = graphicsDevice;
            this.shaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<SpriteToVolumeShaders>(SchaderCollectionStorage.Default);
            this.volumeSize = volumeSize;
            // The texture object is disposed when the using block ends, and only the two views
            // acquired from it are kept, both freed in Dispose.
            using (var distTexture = graphicsDevice.ResourceFactory.CreateWriteableVolume(volumeSize, Format.R32_Float))
            {
                distanceFieldView = distTexture.AcquireReadView();
                distanceWriteView = distTexture.AcquireUnorderedView();
            }

            // SliceCount is fixed after construction, so Apply only rewrites the transform and the
            // power.
            this.cb.SliceCount = volumeSize.Z;
            constantBuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cbuffer>();
        }

        public void Apply(
            Direct3D11GraphicsContext graphicsContext,
            StructuredBufferReadView positionBuffer,
            Matrix transform,
            float power,
            bool blur,
            Action<Direct3D11GraphicsContext> drawAction
            )
        {
            // The pooled volume serves as a render target here and then as a blur input or copy
            // source, and it stays locked only for this call.
            var targetLock = graphicsDevice.ResourceCache.LockVolume(new RenderVolumeDesc { Format = Format.R32_Float, Size = volumeSize, WriteMode = VolumeWriteMode.RenderTarget });
            // The volume is cleared to zero on every call so that additive blending starts from an
            // empty volume.
            graphicsContext.ClearRenderTarget(targetLock.Resource.RenderView, Color4.Black);

            // The transform is transposed to match the column-major matrix packing that HLSL uses
            // by default in constant buffers.
            cb.SDFTransform = Matrix.Transpose(transform);
            cb.power = power;
            graphicsContext.WriteConstantBuffer(constantBuffer, ref cb);
            // The buffer is bound for the vertex, geometry and compute stages, so the blur shader
            // sees the same values.
            graphicsContext.ResourceBindings.AttachConstantBuffer(constantBuffer, 0, ResourceBindingStageFlags.Vertex | ResourceBindingStageFlags.Geometry | ResourceBindingStageFlags.Compute);
            // Points are read from a structured buffer in the vertex stage rather than from a
            // vertex buffer, which is why the layout below is null.
            graphicsContext.ResourceBindings.AttachBufferReadView(positionBuffer, 0, ResourceBindingStageFlags.Vertex);

            graphicsContext.AttachNullLayout(SharpDX.Direct3D.PrimitiveTopology.PointList);
            graphicsContext.SetPipelineState(shaders.Render());

            // enable additive blending
            graphicsContext.PushState(graphicsDevice.RenderStates.Combined.GetState(RenderStatePreset.AddAll));

            graphicsContext.PushFrameBuffer(targetLock.Resource.FrameBuffer);
            // drawAction issues the actual draw and so decides the point count, and it runs with
            // the pipeline, blend state and frame buffer already in place.
            drawAction(graphicsContext);
            // Pops the additive blend state first, then unbinds the points and restores the
            // previous frame buffer.
            graphicsContext.PopState();
            graphicsContext.ResourceBindings.DetachResourceReadView(0, ResourceBindingStageFlags.Vertex);
            graphicsContext.PopFrameBuffer();

            // blur
            if (blur)
            {
                // The blur reads the summed volume at slot 0 and writes the owned volume through
                // its unordered view.
                graphicsContext.SetComputeState(shaders.Blur());
                graphicsContext.ResourceBindings.AttachTextureReadView(targetLock.Resource.ReadView, 0, ResourceBindingStageFlags.Compute);
                graphicsContext.ResourceBindings.AttachComputeTextureWriteView(this.distanceWriteView, 0);

                graphicsContext.DispatchXYZ(volumeSize, new Int3(Group_Size, Group_Size, Group_Size));

                graphicsContext.ResourceBindings.DetachResourceReadView(0, ResourceBindingStageFlags.Compute);
                graphicsContext.ResourceBindings.DetachComputeResourceWriteView(0);
            }
            else
                graphicsContext.Copy(targetLock.Resource.ReadView, distanceFieldView);

            // The pooled volume goes back to the pool, and by this point its contents have already
            // been blurred or copied into the owned volume.
            targetLock.Unlock();
        }

        public void Dispose()
        {
            Core.Utilities.SafeDispose(ref distanceFieldView);
            Core.Utilities.SafeDispose(ref distanceWriteView);
            Core.Utilities.SafeDispose(ref constantBuffer);
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
        }
    }
}
