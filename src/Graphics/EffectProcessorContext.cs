/*
 * Runs a list of effect commands over an input texture, ping-ponging between two single-pass
 * render holders so each effect unit reads the previous result and writes into the other target.
 * Apply first resets the dry/wet stack and binds the shared pixel-shader resources: dry/wet at
 * constant slot 10, output size at slot 9, and the global mask at texture slot 32 with a
 * linear-clamp sampler at slot 1. During a pass, effect units and context commands call back into
 * this object to push or pop dry/wet, bind a local mask or register one cleanup action.
 */
using SeldaVik.Core;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Buffer = SharpDX.Direct3D11.Buffer;

namespace SeldaVik.Graphics.Direct3D11.Compositing
{
    using SeldaVik.Graphics.Direct3D11;

    [ComVisible(false)]
    public class EffectProcessorContext : IEffectProcessorContext, IDisposable
    {
        Direct3D11GraphicsDevice graphicsDevice;
        MipRenderer mipRenderer;
        SinglePassEffectHolder singlePassEffectRead;
        SinglePassEffectHolder singlePassEffectWrite;

        /// <summary>
        /// Set by ApplyCustomMask during a unit's Apply. After that unit's pass, Apply rebinds
        /// MaskTexture at slot 32 and clears the flag.
        /// </summary>
        bool isCustomMaskApplied;
        /// <summary>
        /// Holds at most one action, so a second AppendCustomCleanTask before the pass ends
        /// replaces the first.
        /// </summary>
        Action customCleanAction;

        DynamicConstantBuffer drywetcbuffer;
        DynamicConstantBuffer textureSizeBuffer;
        /// <summary>
        /// Stack of earlier dry/wet values. dryWet is the current one, and it is copied into
        /// drywetcbuffer whenever it changes.
        /// </summary>
        Stack<float> dryWetStack =new Stack<float>();
        float dryWet = 1f;

        public Texture2dReadView MaskTexture
        {
            get;set;
        }

        public float DryWet
        {
            get { return dryWet; }
        }

        /// <summary>
        /// Saves the current value, then combines it with the new one by mode. With current 0.8 and
        /// argument 0.5, Replace gives 0.5, Multiply 0.4 and Add 1.3, since nothing is clamped. Any
        /// other mode leaves the value unchanged but still pushes, so each push pairs with one
        /// PopDryWet.
        /// </summary>
        public void PushDryWet(float dryWet,OpacityOperationMode mode)
        {
            this.dryWetStack.Push(this.dryWet);
            if(mode == OpacityOperationMode.Replace)
            {
                this.dryWet = dryWet;
            }else if(mode ==OpacityOperationMode.Multiply)
            {
                this.dryWet = this.dryWet * dryWet;
            }else if(mode == OpacityOperationMode.Add)
            {
                this.dryWet = this.dryWet + dryWet;
            }

           graphicsDevice.GraphicsContext.WriteConstantBuffer(drywetcbuffer, this.dryWet);
        }

        /// <summary>
        /// Restores the value saved by the matching push and uploads it. On an empty stack,
        /// Stack.Pop throws InvalidOperationException.
        /// </summary>
        public void PopDryWet()
        {
            this.dryWet = dryWetStack.Pop();
            graphicsDevice.GraphicsContext.WriteConstantBuffer(drywetcbuffer, this.dryWet);
        }

        public EffectProcessorContext(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            mipRenderer = new MipRenderer(this.graphicsDevice);
            singlePassEffectRead = new SinglePassEffectHolder(this.graphicsDevice);
            singlePassEffectWrite = new SinglePassEffectHolder(this.graphicsDevice);

            this.drywetcbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<float>();
            this.textureSizeBuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Vector4>();
        }

        /// <summary>
        /// The returned view is the input itself when no effect-unit command runs. Otherwise it is
        /// the read view of an internal holder that later passes write into again.
        /// </summary>
        public Texture2dReadView Apply(Texture2dReadView input, Size2 outputSize, IReadOnlyList<EffectCommand> commands, float dryWet)
        {
            // Clearing first drops entries left by unbalanced pushes in an earlier call. The
            // Replace push then sets the starting value and keeps the previous value as the bottom
            // entry.
            dryWetStack.Clear();
            this.PushDryWet(dryWet,OpacityOperationMode.Replace);

            graphicsDevice.GraphicsContext.ResourceBindings.AttachConstantBuffer(drywetcbuffer, 10, ResourceBindingStageFlags.Pixel);
            graphicsDevice.GraphicsContext.ResourceBindings.AttachConstantBuffer(textureSizeBuffer, 9, ResourceBindingStageFlags.Pixel);

            // Holds width, height and their reciprocals: 1920x1080 gives (1920, 1080, 1/1920,
            // 1/1080). A zero dimension gives an infinite reciprocal because the division is done
            // in float.
            Vector4 sizes = new Vector4(outputSize.Width, outputSize.Height, 1f / outputSize.Width, 1f / outputSize.Height);
            graphicsDevice.GraphicsContext.WriteConstantBuffer(textureSizeBuffer, ref sizes);

            if (MaskTexture != null)
            {
                graphicsDevice.GraphicsContext.ResourceBindings.AttachTextureReadView(MaskTexture, 32, ResourceBindingStageFlags.Pixel);
                graphicsDevice.GraphicsContext.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(Core.Graphics.SamplerStatePreset.LinearClamp), 1, ResourceBindingStageFlags.Pixel);
            }

            Texture2dReadView currentView = input;
            for (int i = 0; i < commands.Count; i++)
            {
                EffectCommand command = commands[i];
                if(command.CommandType == EffectCommandType.EffectUnit)
                {
                    IEffectUnit effectUnit = command.EffectUnit;
                    // Only this unit reads the mip-renderer output, because currentView is
                    // replaced by the pass output right after.
                    if (effectUnit.Descriptor.RequiresMipChain)
                        currentView = mipRenderer.Apply(currentView, outputSize);

                    // The clear hits the holder about to be written, before the unit draws into
                    // it.
                    if (effectUnit.Descriptor.ClearColor != null)
                        singlePassEffectWrite.Clear(graphicsDevice.GraphicsContext, effectUnit.Descriptor.ClearColor.Value);

                    // Order matters: the unit sets its pipeline state and constants first, then
                    // the holder is sized and the current view is bound at texture slot 0 just
                    // before the draw.
                    effectUnit.Apply(this, currentView);
                    singlePassEffectWrite.SetProperties(outputSize, null);
                    graphicsDevice.GraphicsContext.ResourceBindings.AttachTextureReadView(currentView, 0, ResourceBindingStageFlags.Pixel);
                    singlePassEffectWrite.Apply(graphicsDevice.GraphicsContext);

                    // This pass's output becomes the next unit's input.
                    currentView = singlePassEffectWrite.ReadView;

                    // Restores the global mask after a unit bound its own through ApplyCustomMask.
                    if (isCustomMaskApplied)
                    {
                        graphicsDevice.GraphicsContext.ResourceBindings.AttachTextureReadView(MaskTexture, 32, ResourceBindingStageFlags.Pixel);
                        isCustomMaskApplied = false;
                    }

                    if (customCleanAction != null)
                    {
                        customCleanAction();
                        customCleanAction = null;
                    }

                    // Swapping makes the holder just written the read side, so the next pass
                    // writes into the other target instead of the texture it samples.
                    SharpDX.Utilities.Swap(ref singlePassEffectRead, ref singlePassEffectWrite);
                }else if(command.CommandType == EffectCommandType.ContextCommand)
                {
                    // The action receives this object, so it can call its public methods such as
                    // PushDryWet between units. Commands of any other type are skipped.
                    command.ContextAction(this);
                }
            }

            // Only slot 32 is unbound here; the constant buffers, the sampler and slot 0 stay
            // attached.
            if(MaskTexture!=null)
                graphicsDevice.GraphicsContext.ResourceBindings.DetachResourceReadView(32, ResourceBindingStageFlags.Pixel);

            return currentView;
        }

        /// <summary>
        /// Meant to be called during a unit's Apply: the action runs once after that unit's pass
        /// and is then cleared.
        /// </summary>
        public void AppendCustomCleanTask(Action customCleanTaskAction)
        {
            this.customCleanAction = customCleanTaskAction;
        }

        /// <summary>
        /// Binds at slot 32 right away, replacing the global mask for the current pass only.
        /// </summary>
        public void ApplyCustomMask(Texture2dReadView maskTexture)
        {
            graphicsDevice.GraphicsContext.ResourceBindings.AttachTextureReadView(maskTexture, 32, ResourceBindingStageFlags.Pixel);
            isCustomMaskApplied = true;
        }

        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref textureSizeBuffer);
            SeldaVik.Core.Utilities.SafeDispose(ref drywetcbuffer);
            SeldaVik.Core.Utilities.SafeDispose(ref singlePassEffectRead);
            SeldaVik.Core.Utilities.SafeDispose(ref singlePassEffectWrite);
        }
    }
}
