/*
 * Runs a chain of jump-flood passes in the pixel pipeline to turn a 2D input texture into a
 * single-channel float texture. Apply draws a seed pass from the input into a two-channel float
 * target. It then ping-pongs between two pooled targets, one pass per halving level of the texture
 * size, and resolves the last target into an R32 result. Every pass draws three points through a
 * full-screen-triangle pipeline. The result target stays locked after Apply and is unlocked only
 * by the next Apply or by Dispose, so the returned view is valid until then.
 */
using SeldaVik.Core;
using SharpDX;
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11.Algorithms
{
    // An implementation of the jump flood algorithm with some twists
    //
    // - A mode to generate a proper distance field signed by a reference texture
    // - Some options on the kind of sampling with could be chessboard, manhattan or euclidean distance

    [ComVisible(false)]
    public sealed class JumpFlood
    {
        public enum Mode
        {
            Unsigned,
            TwoPass,
            Edge
        }

        // <param name="invert">invert the target texture, usefull if you want the inside to be signed positive instead of negative</param>
        // <param name="referenceValue">everything above this value is = 1</param>

        [StructLayout(LayoutKind.Sequential)]
        struct cbuffer
        {
            /// <summary>
            /// An int is used where the shader needs a flag: it is 1 when enableDiagonals is set
            /// and 0 otherwise.
            /// </summary>
            public int diagonals;
            public float referenceValue;
            /// <summary>
            /// This is the pass count from ComputeLevels, and currentIter runs from 0 to maxLevel -
            /// 1, rewritten before each pass.
            /// </summary>
            public int maxLevel;
            public int currentIter;
            public int width;
            public int height;
            public float scale;
        }

        /// <summary>
        /// A single CPU-side copy serves every pass of a call, and only currentIter changes inside
        /// the flood loop.
        /// </summary>
        cbuffer cb;

        Direct3D11GraphicsDevice graphicsDevice;
        JumpFloodShaders shaders;
        DynamicConstantBuffer constantBuffer;
        /// <summary>
        /// This pooled R32_Float target supplies the read view that Apply returns, and it stays
        /// locked between calls so the caller can still read from it.
        /// </summary>
        ResourcePoolEntry<RenderTargetWithReadView, RenderTargetDesc> result;

        public JumpFlood(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection(() => new JumpFloodShaders(graphicsDevice), Core.Graphics.SchaderCollectionStorage.Default);
            this.constantBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cbuffer>();
        }

        public Texture2dReadView Apply(
            Direct3D11GraphicsContext graphicsContext,
            Texture2dReadView inputTexture,
            Mode mode,
            bool invert,
            float referenceValue,
            bool enableDiagonals,
            float scale
            )
        {
            ComputeLevels(inputTexture.Size);

            // Returning the previous result to the pool here invalidates the view the previous
            // Apply returned.
            result?.Unlock();

            // The result holds one float per pixel, and the two ping-pong targets hold two floats
            // each, with all three matching the input size.
            result = graphicsDevice.ResourceCache.LockRenderTarget(new RenderTargetDesc { Format = SharpDX.DXGI.Format.R32_Float, IsComputeVisible = false, MipChain = false, MipChainSliceAccess = false, Size = inputTexture.Size });
            var targetA = graphicsDevice.ResourceCache.LockRenderTarget(new RenderTargetDesc { Format = SharpDX.DXGI.Format.R32G32_Float, IsComputeVisible = false, MipChain = false, MipChainSliceAccess = false, Size = inputTexture.Size });
            var targetB = graphicsDevice.ResourceCache.LockRenderTarget(new RenderTargetDesc { Format = SharpDX.DXGI.Format.R32G32_Float, IsComputeVisible = false, MipChain = false, MipChainSliceAccess = false, Size = inputTexture.Size });

            cb.currentIter = 0;
            cb.diagonals = enableDiagonals ? 1 : 0;
            cb.height = inputTexture.Size.Height;
            // Integer halving decides the count. For example, a 512x256 input gives 9 passes,
            // because the loop runs until both sides reach 1.
            cb.maxLevel = ComputeLevels(inputTexture.Size);
            cb.referenceValue = referenceValue;
            cb.scale = scale;
            cb.width = inputTexture.Size.Width;

            // A null layout is set, so the three points drawn in each pass carry no vertex data.
            graphicsContext.AttachNullLayout(SharpDX.Direct3D.PrimitiveTopology.TriangleList);

            // The buffer is bound once for every pass of this call, and its contents are
            // overwritten before each flood pass.
            graphicsContext.ResourceBindings.AttachConstantBuffer(constantBuffer, 0, ResourceBindingStageFlags.Pixel);
            graphicsContext.WriteConstantBuffer(constantBuffer, ref cb);

            // Edge seeds with the edge shader, while Unsigned seeds with the init shader or the
            // inverted init shader, depending on invert.
            if (mode == Mode.Unsigned || mode == Mode.Edge)
            {
                // Initialize something from the input

                graphicsContext.PushFrameBuffer(targetB.Resource.FrameBuffer);

                // The input stays at slot 0 for all passes, and the working target always goes to
                // slot 1.
                graphicsContext.ResourceBindings.AttachTextureReadView(inputTexture, 0, ResourceBindingStageFlags.Pixel);

                if (mode == Mode.Edge)
                    graphicsContext.SetPipelineState(shaders.GetPipelineState_Edge());
                else
                {
                    if (invert)
                        graphicsContext.SetPipelineState(shaders.GetPipelineState_Init_Invert());
                    else
                        graphicsContext.SetPipelineState(shaders.GetPipelineState_Init());
                }

                graphicsContext.DrawPoints(3);

                graphicsContext.PopFrameBuffer();

                // jump-flood iterate
                // do the needed iterations to pass the pixel information over the whole texture
                // everything is done in screen space so there is no need to generate an additional quad each iteration

                Core.Utilities.Swap(ref targetB, ref targetA);

                // The seed wrote targetB and the swap above made it targetA. Each pass reads
                // targetA, writes targetB and swaps, so after the loop targetA holds the latest
                // pass.
                for (int level = 0; level < cb.maxLevel; level++)
                {
                    cb.currentIter = level;
                    graphicsContext.WriteConstantBuffer(constantBuffer, ref cb);

                    graphicsContext.ResourceBindings.AttachTextureReadView(targetA.Resource.ReadView, 1, ResourceBindingStageFlags.Pixel);

                    graphicsContext.PushFrameBuffer(targetB.Resource.FrameBuffer);

                    graphicsContext.SetPipelineState(shaders.GetPipelineState_JumpFlood());
                    graphicsContext.DrawPoints(3);

                    graphicsContext.PopFrameBuffer();

                    // Detaching slot 1 before the swap keeps the texture that next becomes the
                    // render target from still being bound as an input.
                    graphicsContext.ResourceBindings.DetachResourceReadView(1, ResourceBindingStageFlags.Pixel);

                    Core.Utilities.Swap(ref targetB, ref targetA);
                }

                // Get information from the last pass

                graphicsContext.PushFrameBuffer(result.Resource.FrameBuffer);

                // targetA holds the last flood pass here, or the seed itself when maxLevel is 0
                // for a 1x1 input.
                graphicsContext.ResourceBindings.AttachTextureReadView(targetA.Resource.ReadView, 1, ResourceBindingStageFlags.Pixel);

                // Both resolve shaders write the R32 result, with Edge producing the signed
                // variant and Unsigned the unsigned one.
                if (mode == Mode.Edge)
                    graphicsContext.SetPipelineState(shaders.GetPipelineState_Get_Signed_Edge());
                else
                    graphicsContext.SetPipelineState(shaders.GetPipelineState_Get_Unsigned());

                graphicsContext.DrawPoints(3);

                graphicsContext.PopFrameBuffer();
            }

            // cleanup

            targetA.Unlock();
            // Both ping-pong targets go back to the pool on every call, and only result stays
            // locked.
            targetB.Unlock();

            // Clears three pixel slots starting at 0, which covers the input at 0 and the flood
            // target at 1.
            graphicsContext.ResourceBindings.DetachResourceReadViews(0, 3, ResourceBindingStageFlags.Pixel);

            // This view stays valid until the next Apply or Dispose unlocks result.
            return result.Resource.ReadView;
        }

        /// <summary>
        /// Counts halvings until both sides reach 1, e.g. 256x64 gives 8 and 1x N gives floor(log2 N).
        /// </summary>
        private int ComputeLevels(Size2 size)
        {
            int level = 0;
            // Integer division rounds down, so a side of 5 goes 5→2→1 for 2 levels, and a side of
            // 300 needs 8.
            while (size.Width > 1 || size.Height > 1)
            {
                level++;
                size.Width /= 2;
                size.Height /= 2;
                size.Width = Math.Max(1, size.Width);
                size.Height = Math.Max(1, size.Height);
            };
            return level;
        }

        public void Dispose()
        {
            // Unlocking here invalidates the last view that Apply returned.
            result?.Unlock();
            result = null;

            Core.Utilities.SafeDispose(ref constantBuffer);
            // The shaders go back to the factory that created them rather than being disposed.
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
        }
    }
}
