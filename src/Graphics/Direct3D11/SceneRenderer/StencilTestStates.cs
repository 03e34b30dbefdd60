/*
 * Builds four render states from device presets, each with its own depth-stencil state that turns
 * off depth testing and compares stencil per pixel without writing it. Three of them share one
 * description using an Equal test against the PixelWrite and NoShading bits. The glow state reuses
 * that description with NotEqual, mask 8 and reference 8. The no-blend states start from the
 * Solid2d preset and the others start from AddAll. Dispose releases the four depth-stencil objects
 * built here.
 */
using System;
using System.Runtime.InteropServices;
using SeldaVik.Core.Graphics;
using SharpDX.Direct3D11;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    [ComVisible(false)]
    public class StencilTestStates : IDisposable
    {
        #region Fields

        /// <summary>
        /// Field names differ from the properties: noBlendWithUnlit is NoBlendUnlit,
        /// noBlendWithUnlitDisabled is NoBlendLit, and additiveWithUnlitDisabled is AdditiveLit.
        /// </summary>
        RenderState noBlendWithUnlit;
        RenderState noBlendWithUnlitDisabled;
        RenderState additiveWithUnlitDisabled;
        RenderState glowPassEnabled;

        #endregion

        #region Properties

        public RenderState NoBlendUnlit
        {
            get { return noBlendWithUnlit; }
        }

        public RenderState NoBlendLit
        {
            get { return noBlendWithUnlitDisabled; }
        }

        public RenderState AdditiveLit
        {
            get { return additiveWithUnlitDisabled; }
        }

        public RenderState GlowPassEnabled
        {
            get { return glowPassEnabled; }
        }

        #endregion

        #region Creation

        public StencilTestStates(Direct3D11GraphicsDevice graphicsDevice)
        {
            // Each state is a separate clone, so replacing its DepthStencil below affects only
            // that clone.
            noBlendWithUnlit = graphicsDevice.RenderStates.Combined.GetState(RenderStatePreset.Solid2d).Clone();
            noBlendWithUnlitDisabled = graphicsDevice.RenderStates.Combined.GetState(RenderStatePreset.Solid2d).Clone();
            additiveWithUnlitDisabled = graphicsDevice.RenderStates.Combined.GetState(RenderStatePreset.AddAll).Clone();
            glowPassEnabled = graphicsDevice.RenderStates.Combined.GetState(RenderStatePreset.AddAll).Clone();

            // Used as the stencil read mask, so only these bits of the stored stencil value take
            // part in the Equal test.
            StencilMaterialBits maskBits = StencilMaterialBits.PixelWrite | StencilMaterialBits.NoShading;

            // With Equal, a pixel passes when reference AND mask equals stored stencil AND mask.
            // Every operation is Keep and the write mask is 0, so the stencil buffer is never
            // changed and depth is ignored.
            var lightDepthStencilStateDesc = new DepthStencilStateDescription()
            {
                BackFace = new DepthStencilOperationDescription()
                {
                    Comparison = Comparison.Equal,
                    DepthFailOperation = StencilOperation.Keep,
                    FailOperation = StencilOperation.Keep,
                    PassOperation = StencilOperation.Keep
                },
                FrontFace = new DepthStencilOperationDescription()
                {
                    Comparison = Comparison.Equal,
                    DepthFailOperation = StencilOperation.Keep,
                    FailOperation = StencilOperation.Keep,
                    PassOperation = StencilOperation.Keep
                },
                DepthComparison = Comparison.Always,
                DepthWriteMask = DepthWriteMask.Zero,
                IsDepthEnabled = false,
                IsStencilEnabled = true,
                StencilReadMask = (byte)maskBits,
                StencilWriteMask = 0,
            };


            noBlendWithUnlitDisabled.DepthStencil = new DepthStencilState((Device)graphicsDevice, lightDepthStencilStateDesc);
            // Both lit states pass only where the masked stencil bits equal the masked value of 1.
            noBlendWithUnlitDisabled.DepthStencilReference = 1;

            additiveWithUnlitDisabled.DepthStencil = new DepthStencilState((Device)graphicsDevice, lightDepthStencilStateDesc);
            additiveWithUnlitDisabled.DepthStencilReference = 1;

            noBlendWithUnlit.DepthStencil = new DepthStencilState((Device)graphicsDevice,lightDepthStencilStateDesc);
            // The reference is the whole mask, so this state passes only where both mask bits are
            // set.
            noBlendWithUnlit.DepthStencilReference = (int)maskBits;

            // The earlier states already hold their own state objects, so these edits change only
            // the glow state.
            lightDepthStencilStateDesc.BackFace.Comparison = Comparison.NotEqual;
            lightDepthStencilStateDesc.FrontFace.Comparison = Comparison.NotEqual;
            // Only stencil bit 8 is compared, so the glow state passes where that bit is clear. A
            // stored value of 9 gives 9 AND 8 = 8, which equals the reference and fails. A stored
            // value of 1 gives 0 and passes.
            lightDepthStencilStateDesc.StencilReadMask = 8;

            glowPassEnabled.DepthStencil = new DepthStencilState((Device)graphicsDevice, lightDepthStencilStateDesc);
            glowPassEnabled.DepthStencilReference = 8;
        }
        #endregion

        #region Operations

        /// <summary>
        /// Disposes only the depth-stencil objects made in the constructor.
        /// </summary>
        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref noBlendWithUnlit.DepthStencil);
            SeldaVik.Core.Utilities.SafeDispose(ref noBlendWithUnlitDisabled.DepthStencil);
            SeldaVik.Core.Utilities.SafeDispose(ref additiveWithUnlitDisabled.DepthStencil);
            SeldaVik.Core.Utilities.SafeDispose(ref glowPassEnabled.DepthStencil);
        }

        #endregion
    }
}
