/*
 * Runs an image-processing chain once per frame: each pass of the chosen technique draws or
 * dispatches into a render target locked from the device's resource cache, and can read the
 * previous pass's output through textureContext. Targets used during a frame are collected in
 * intermediateTargets and unlocked at the start of the next call, while the final one is held in
 * lastFrameResult so the published output stays valid until a newer one replaces it.
 */
using System;
using System.Linq;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.DXGI;

namespace SeldaVik.Graphics.Direct3D11.TextureShaders
{
    public partial class TextureShaderRenderer
    {
        /// <summary>
        /// Runs the passes of the selected technique, each into a pooled target; the last target
        /// becomes the output and stays locked until the next frame replaces it.
        /// </summary>
        public void Apply(Direct3D11GraphicsContext graphicsContext)
        {
            // Returns the previous frame's intermediate targets to the pool; the previous output
            // is not in this list, having been removed from it.
            for (int i = 0; i < intermediateTargets.Count; i++)
            {
                intermediateTargets[i].Unlock();
            }
            intermediateTargets.Clear();

            if (!enabled.Value)
            {
                // With preserveIfDisabled set, the last output stays locked and published while
                // the chain is off.
                if (!preserveIfDisabled.Value && lastFrameResult != null)
                {
                    lastFrameResult.Unlock();
                    lastFrameResult = null;
                    textureOutput.Value = null;
                }
                return;
            }

            if (techniqueNames.Value != techniqueName)
            {
                techniqueName = techniqueNames.Value;
                // An unknown name falls back to the first technique; the lookup only reruns when
                // the selected name changes.
                selectedTechnique = techniques.FirstOrDefault(t => t.Name == techniqueName) ?? techniques[0];
            }

            var input = textureInput.Value;
            // Sizes are clamped to at least 1, so a default size of (0.4, 300) gives 1x300.
            var initialSize = useDefaultSize.Value || input == null
                ? new Size2(Math.Max(1, (int)defaultSize.Value.X), Math.Max(1, (int)defaultSize.Value.Y))
                : input.Size;
            var initialFormat = useFormat.Value || input == null ? format.Value : input.Format;

            foreach (var action in effectPinActions)
                action();

            textureContext.SetInitial(input);

            var currentSize = initialSize;
            var currentFormat = initialFormat;
            ResourcePoolEntry<RenderTargetWithReadView, RenderTargetDesc> result = null;
            var passes = selectedTechnique.Passes;

            for (int p = 0; p < passes.Length;)
            {
                // A pass repeats RepeatCount times; with RepeatNext set, the block of it and the
                // next RepeatNext passes repeats as a whole.
                int blockLength = Math.Min(passes.Length - p, 1 + Math.Max(0, passes[p].RepeatNext));
                // Example: passes A (RepeatNext 1, RepeatCount 2), B, C give blockLength 2 and run
                // A, B, A, B, then C once; B's own repeat settings are never read because it
                // starts no block.
                int repeatCount = Math.Max(1, passes[p].RepeatCount);

                for (int r = 0; r < repeatCount; r++)
                {
                    for (int b = 0; b < blockLength; b++)
                    {
                        var pass = passes[p + b];
                        // Only the final repetition of the final pass counts as last, so
                        // applyMipsOnLastPass affects a single target.
                        bool lastPass = p + b == passes.Length - 1 && r == repeatCount - 1;

                        var size = pass.SizeAsInitial ? initialSize : currentSize;
                        // A 1920x1080 size with scale (0.5, 0.5) gives 960x540, and a second such
                        // pass gives 480x270 unless it sets SizeAsInitial.
                        if (pass.TextureScale.HasValue)
                            size = new Size2(Math.Max(1, (int)(size.Width * pass.TextureScale.Value.X)), Math.Max(1, (int)(size.Height * pass.TextureScale.Value.Y)));
                        var passFormat = pass.TextureFormat != Format.Unknown ? pass.TextureFormat : currentFormat;
                        bool mips = pass.ApplyMips || (lastPass && applyMipsOnLastPass.Value);

                        var target = graphicsDevice.ResourceCache.LockRenderTarget(new RenderTargetDesc
                        {
                            Size = size,
                            Format = passFormat,
                            MipChain = mips,
                            IsComputeVisible = pass.IsCompute,
                        });
                        intermediateTargets.Add(target);

                        textureContext.PassIndex = p + b;
                        textureContext.RepeatIndex = r;
                        // Index, repeat and output size are set before contextActions run, so
                        // those actions see the current pass.
                        textureContext.SetOutputSize(size);
                        foreach (var action in contextActions)
                            action(textureContext);

                        var renderTarget = target.Resource;
                        if (pass.IsCompute)
                        {
                            graphicsContext.ResourceBindings.AttachComputeTextureWriteView(renderTarget.UnorderedView, 0);
                            pass.Apply(graphicsContext);
                            // Group size is clamped to at least 1x1; the write view is detached
                            // afterwards so the target is no longer bound for writing when it is
                            // read.
                            graphicsContext.DispatchXY(size, new Size2(Math.Max(1, pass.groupSize.Width), Math.Max(1, pass.groupSize.Height)));
                            graphicsContext.ResourceBindings.DetachComputeResourceWriteView(0);
                        }
                        else
                        {
                            graphicsContext.PushFrameBuffer(renderTarget.FrameBuffer);
                            // Only the first target of the frame is cleared, since result is still
                            // null only for that pass.
                            if (result == null && clearFirst.Value)
                                graphicsContext.ClearRenderTarget(renderTarget.RenderView, clearFirstColor.Value);
                            graphicsContext.AttachNullLayout(PrimitiveTopology.TriangleList);
                            pass.Apply(graphicsContext);
                            // Three vertices with no input layout, so the pass's shaders have to
                            // produce the triangle positions themselves.
                            graphicsContext.DrawPoints(3, 0);
                            graphicsContext.PopFrameBuffer();
                        }

                        if (mips)
                            graphicsContext.BuildMipChain(renderTarget.ReadView);

                        textureContext.SetLastTexture(renderTarget.ReadView);
                        currentSize = size;
                        currentFormat = passFormat;
                        result = target;
                    }
                }
                p += blockLength;
            }

            // When no pass ran, the input is published unchanged.
            if (result == null)
            {
                textureOutput.Value = input;
                return;
            }

            // The final target leaves the intermediate list so the next call does not unlock it,
            // and the previous output is unlocked only now that a new one takes its place.
            intermediateTargets.Remove(result);
            if (lastFrameResult != null)
                lastFrameResult.Unlock();
            lastFrameResult = result;
            textureOutput.Value = result.Resource.ReadView;
        }
    }
}
