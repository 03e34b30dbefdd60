/*
 * Merges a list of layer textures into one render target that it owns and resizes itself.
 * SetProperties must be called first: it drops layers without an input texture, returns false when
 * none remain, and (re)creates the target and its frame buffer views. Apply then copies the first
 * remaining layer into the target with a plain blit. It draws every later layer into the same
 * target through its unordered view, using one of five shader collections picked per layer from
 * its mask and lookup-layout flags. Result exposes the composed target as a readable texture.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SharpDX;
using Rectangle = SharpDX.Rectangle;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11.Compositing
{
    [ComVisible(false)]
    public class MultiLayerMixer : IDisposable
    {
        private readonly Direct3D11GraphicsDevice graphicsDevice;

        private BlitShaders blitShaders;

        /// <summary>
        /// One collection per mask/lookup combination; each is indexed by blend mode and alpha
        /// fetch mode through GetPipelineState.
        /// </summary>
        private TypedLoadUAVShaders blendShaders_Basic;
        private TypedLoadUAVShaders_Mask blendShaders_Mask;
        private TypedLoadUAVShaders_Lookup blendShaders_Lookup;
        private TypedLoadUAVShaders_LookupMask blendShaders_LookupMask;
        private TypedLoadUAVShaders_LookupPacked blendShaders_LookupMaskPacked;

        /// <summary>
        /// Holds the vertex-stage texture transform: identity for the base blit, then each layer's
        /// TexTransform.
        /// </summary>
        private DynamicConstantBuffer textureTransformBuffer;
        /// <summary>
        /// Per-layer pixel-stage values written from cbParams; its layout must stay in step with
        /// the pixel shaders that read it.
        /// </summary>
        private DynamicConstantBuffer constantBuffer;

        /// <summary>
        /// Null until the first successful SetProperties; Result throws until then because it
        /// dereferences this field.
        /// </summary>
        private AliasedBlendTargetResource blendTarget;
        private FrameBufferView frameBuffer;
        /// <summary>
        /// Built from the target size alone, without the render view, so blend passes get a frame
        /// buffer and viewport size while the target itself is bound only as an unordered view.
        /// </summary>
        private FrameBufferView nullFrameBuffer;

        /// <summary>
        /// Reused between calls; Clear keeps the list's capacity, so repeated calls with up to 32
        /// layers do not grow it.
        /// </summary>
        private List<BlendUnit> filtered = new List<BlendUnit>(32);

        public MultiLayerMixer(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;

            textureTransformBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Matrix>();
            constantBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cbParams>();

            blitShaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection(() => new BlitShaders(this.graphicsDevice));

            blendShaders_Basic = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<TypedLoadUAVShaders>();
            blendShaders_Mask = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<TypedLoadUAVShaders_Mask>();

            blendShaders_Lookup = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<TypedLoadUAVShaders_Lookup>();
            blendShaders_LookupMask = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<TypedLoadUAVShaders_LookupMask>();
            blendShaders_LookupMaskPacked = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<TypedLoadUAVShaders_LookupPacked>();
        }

        public void Dispose()
        {
            Utilities.SafeDispose(ref this.textureTransformBuffer);
            Utilities.SafeDispose(ref this.constantBuffer);

            Utilities.SafeDispose(ref this.blendTarget);

            this.graphicsDevice.ShaderCollectionFactory.Release(this.blitShaders);

            this.graphicsDevice.ShaderCollectionFactory.Release(this.blendShaders_Basic);
            this.graphicsDevice.ShaderCollectionFactory.Release(this.blendShaders_Mask);
            this.graphicsDevice.ShaderCollectionFactory.Release(this.blendShaders_Lookup);
            this.graphicsDevice.ShaderCollectionFactory.Release(this.blendShaders_LookupMask);
            this.graphicsDevice.ShaderCollectionFactory.Release(this.blendShaders_LookupMaskPacked);
        }

        public Texture2dReadView Result
        {
            get { return this.blendTarget.ShaderView; }
        }

        /// <summary>
        /// Returns false and leaves the current target untouched when no layer has an input
        /// texture, in which case Apply must not be called. Otherwise the target is kept when the
        /// size matches and replaced when it differs. For example, a 1920×1080 target called with
        /// 1280×720 is disposed and a new 1280×720 target is built.
        /// </summary>
        public bool SetProperties(int width, int height, IReadOnlyList<BlendUnit> blendUnits)
        {
            // Layer order is kept, so the first non-null layer becomes the base that Apply blits
            // and the others are blended over it in sequence.
            this.filtered.Clear();

            for (var i = 0; i < blendUnits.Count; i++)
            {
                if (blendUnits[i].InputTexture != null) this.filtered.Add(blendUnits[i]);
            }

            if (this.filtered.Count == 0) return false;

            if (this.blendTarget != null)
            {
                if (width != this.blendTarget.Size.Width ||
                    height != this.blendTarget.Size.Height)
                {
                    this.blendTarget.Dispose();
                    this.blendTarget = null;
                }
            }

            if (this.blendTarget == null)
            {
                // The frame buffer views are rebuilt together with the target, so they always
                // refer to the current render view and size.
                this.blendTarget = new AliasedBlendTargetResource(this.graphicsDevice,
                    new Size2(width, height));

                this.frameBuffer = new FrameBufferView(this.blendTarget.RenderView);
                this.nullFrameBuffer = new FrameBufferView(this.blendTarget.Size);
            }

            return true;
        }

        /// <summary>
        /// Relies on the state left by SetProperties: filtered[0] must exist and blendTarget must
        /// match it. All pushed state, frame buffers and bound read views are popped or detached
        /// before it returns.
        /// </summary>
        public void Apply(Direct3D11GraphicsContext context)
        {
            // No vertex buffer or input layout is bound, so each three-vertex draw depends on the
            // vertex shader producing its positions without vertex input.
            context.AttachNullLayout(SharpDX.Direct3D.PrimitiveTopology.TriangleList);
            context.PushState(this.graphicsDevice.RenderStates.Combined.GetState(RenderStatePreset.Solid2d));

            context.ResourceBindings.AttachConstantBuffer(this.textureTransformBuffer, 0, ResourceBindingStageFlags.Vertex);
            context.ResourceBindings.AttachConstantBuffer(this.constantBuffer, 0, ResourceBindingStageFlags.Pixel);

            // The base layer is copied untransformed, so the transform buffer is reset to identity
            // before the blit.
            var identity = Matrix.Identity;
            context.WriteConstantBuffer(this.textureTransformBuffer, ref identity);
            context.SetPipelineState(this.blitShaders.BlitTexture());

            context.PushFrameBuffer(this.frameBuffer);
            context.ResourceBindings.AttachTextureReadView(filtered[0].InputTexture, 0, ResourceBindingStageFlags.Pixel);

            // Both sampler slots get LinearMirror here. Later layers overwrite only slot 0, so
            // slot 1 keeps this sampler for the lookup and mask textures.
            context.ResourceBindings.AttachSampler(this.graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearMirror), 0, ResourceBindingStageFlags.Pixel);
            context.ResourceBindings.AttachSampler(this.graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearMirror), 1, ResourceBindingStageFlags.Pixel);
            context.DrawPoints(3);

            // The render-target binding must be released before the same target is bound as an
            // unordered view for the blend passes.
            context.PopFrameBuffer();

            // For performance reasons, we want to utilise UAV rendering strategy here
            // instead of traditional pixel interpolation.
            //
            // While reading and writing on same backbuffer wouldn't necessarily work,
            // the alternative where we use similar backbuffers as ping pong targets
            // is not great either (requires copying texture every draw).
            //
            // We should be able to use *typed load* *in addition to output merger*
            // to read and write the same buffer without aliasing issues. Not
            // only is this better perf-wise than a ping-pong (1/2 vram required),
            // but it is better performing than ordinary 2D blend routines (no need for
            // backbuffer copying which is cheaper than ping-pong but still not that great).
            //
            // The only downside is that typed load is not supported on all hardware.

            if (this.filtered.Count > 1)
            {
                context.PushFrameBuffer(this.nullFrameBuffer);
                // The target is written through output-merger UAV slot 0, which lets the blend
                // shaders read the pixel already composed beneath each layer.
                context.ResourceBindings.AttachTextureWriteViewToOutputMerger(this.blendTarget.UnorderedView, 0);

                // Starts at 1 because filtered[0] is already in the target. With three layers,
                // layers 1 and 2 are drawn over it in that order, each reading the result of the
                // previous pass.
                for (var i = 1; i < this.filtered.Count; i++)
                {
                    var command = this.filtered[i];
                    var transform = command.Properties.TexTransform;

                    // Both alpha fields take the layer opacity, and InvertMask is sent as an int
                    // holding 1 or 0.
                    var scalarBuffer = new cbParams()
                    {
                        Alpha = command.Properties.Opacity,
                        MaskAlpha = command.Properties.Opacity,
                        InvertMask = command.Properties.InvertAlphaMask ? 1 : 0,
                    };

                    context.WriteConstantBuffer(this.constantBuffer, ref scalarBuffer);
                    context.WriteConstantBuffer(this.textureTransformBuffer, ref transform);

                    // Each feature needs both the source's capability and the layer's own switch,
                    // so a source with a mask but EnableAlphaMask off is blended without the mask.
                    var useAlphaMask = command.LookupMaskSource.IsMaskEnabled && command.Properties.EnableAlphaMask;
                    var useCustomLayout = command.LookupMaskSource.IsLayoutEnabled && command.Properties.EnableLookupTexture;

                    context.ResourceBindings.AttachTextureReadView(command.InputTexture, 0, ResourceBindingStageFlags.Pixel);

                    // A layer-supplied sampler replaces slot 0; otherwise LinearClamp is used, not
                    // the LinearMirror from the base blit.
                    if (command.Properties.Sampler != null)
                    {
                        context.ResourceBindings.AttachSampler(command.Properties.Sampler, 0, ResourceBindingStageFlags.Pixel);
                    }
                    else
                    {
                        context.ResourceBindings.AttachSampler(this.graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearClamp), 0, ResourceBindingStageFlags.Pixel);
                    }

                    // Texture slots are fixed across variants: input in 0, layout in 1, mask in 2.
                    // Packed layouts use the packed collection and unpacked ones use LookupMask.
                    if (useAlphaMask && useCustomLayout)
                    {
                        context.ResourceBindings.AttachTextureReadView(command.LookupMaskSource.LayoutTexture, 1, ResourceBindingStageFlags.Pixel);
                        context.ResourceBindings.AttachTextureReadView(command.LookupMaskSource.MaskTexture, 2, ResourceBindingStageFlags.Pixel);

                        if (command.LookupMaskSource.IsLayoutPacked)
                        {
                            var state = this.blendShaders_LookupMaskPacked.GetPipelineState(
                                command.Properties.BlendMode, command.Properties.AlphaChannel);
                            context.SetPipelineState(state);
                        }
                        else
                        {
                            var state = this.blendShaders_LookupMask.GetPipelineState(
                                command.Properties.BlendMode, command.Properties.AlphaChannel);
                            context.SetPipelineState(state);
                        }
                    }
                    else if (useCustomLayout)
                    {
                        // With a layout but no mask, a packed layout still selects the packed
                        // collection and nothing is bound to slot 2 for this layer; an unpacked
                        // layout uses the Lookup collection.
                        context.ResourceBindings.AttachTextureReadView(command.LookupMaskSource.LayoutTexture, 1, ResourceBindingStageFlags.Pixel);

                        if (command.LookupMaskSource.IsLayoutPacked)
                        {
                            var state = this.blendShaders_LookupMaskPacked.GetPipelineState(
                                command.Properties.BlendMode, command.Properties.AlphaChannel);
                            context.SetPipelineState(state);
                        }
                        else
                        {
                            var state = this.blendShaders_Lookup.GetPipelineState(
                                command.Properties.BlendMode, command.Properties.AlphaChannel);
                            context.SetPipelineState(state);
                        }
                    }
                    else if (useAlphaMask)
                    {
                        // Mask only: slot 1 is not rebound, and the mask goes to slot 2 as in the
                        // lookup-and-mask case.
                        var state = this.blendShaders_Mask.GetPipelineState(
                            command.Properties.BlendMode, command.Properties.AlphaChannel);

                        context.SetPipelineState(state);
                        context.ResourceBindings.AttachTextureReadView(command.LookupMaskSource.MaskTexture, 2, ResourceBindingStageFlags.Pixel);
                    }
                    else
                    {
                        // Without mask or layout, only the input texture and sampler feed the
                        // blend.
                        var state = this.blendShaders_Basic.GetPipelineState(
                            command.Properties.BlendMode, command.Properties.AlphaChannel);

                        context.SetPipelineState(state);
                    }

                    // A custom viewport limits the layer to that rectangle; otherwise the viewport
                    // covers the null frame buffer, which is the full target size.
                    if (command.Properties.UseCustomViewport)
                    {
                        context.SetViewport(command.Properties.Viewport);
                    }
                    else
                    {
                        context.SetViewportFromFrameBuffer();
                    }

                    context.DrawPoints(3);
                }

                // The unordered view must be unbound before the target can be read through Result
                // as a shader input.
                context.ResourceBindings.AttachTextureWriteViewToOutputMerger(null, 0);
                context.PopFrameBuffer();
            }

            // Clears all three read slots the passes may have used, whichever variant each layer
            // took, so no layer texture stays bound after Apply.
            context.ResourceBindings.DetachResourceReadView(0, ResourceBindingStageFlags.Pixel);
            context.ResourceBindings.DetachResourceReadView(1, ResourceBindingStageFlags.Pixel);
            context.ResourceBindings.DetachResourceReadView(2, ResourceBindingStageFlags.Pixel);

            // Restores the render state pushed at the start of Apply.
            context.PopState();
        }

        /// <summary>
        /// Field order and types decide the constant buffer layout seen by the blend pixel shaders.
        /// </summary>
        struct cbParams
        {
            public float Alpha;
            public float MaskAlpha;
            public int InvertMask;
        }
    }
}
