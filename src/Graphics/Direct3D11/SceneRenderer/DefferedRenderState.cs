/*
 * Tracks whether a lighting pass is the first since the last Reset and pushes a matching render
 * state from StencilTestStates. The first Apply pushes the no-blend lit state and later ones push
 * the additive lit state, so the first pass overwrites and the rest add onto it. Callers pair each
 * Apply with Restore, which pops the state Apply pushed.
 */
using System;
using System.Runtime.InteropServices;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SharpDX.Direct3D11;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    [ComVisible(false)]
    public sealed class DefferedRenderState
    {
        readonly StencilTestStates stencilStates;


        /// <summary>
        /// Starts false on construction, so Reset must run before the first Apply for that Apply to
        /// push the no-blend state.
        /// </summary>
        bool isFirstPass;


        #region Creation

        public DefferedRenderState(StencilTestStates stencilStates)
        {
            if (stencilStates == null)
                throw new ArgumentNullException("stencilStates");

            this.stencilStates = stencilStates;
        }

        #endregion

        #region Operations

        public void Reset()
        {
            isFirstPass = true;
        }


        public void Apply(Direct3D11GraphicsContext graphicsContext)
        {
            // Apply different state for the first pass
            if (isFirstPass)
            {
                graphicsContext.PushState(stencilStates.NoBlendLit);
            }
            else
            {
                graphicsContext.PushState(stencilStates.AdditiveLit);
            }

            // Cleared after either branch, so every Apply after the first in a cycle adds onto
            // earlier results.
            isFirstPass = false;
        }


        /// <summary>
        /// Mark as if apply were called and an entity was rendered.
        /// </summary>
        public void MarkPass()
        {
            isFirstPass = false;
        }


        public bool IsFirstPass
        {
            get { return isFirstPass; }
        }


        /// <summary>
        /// Pops exactly one state, matching the single PushState in Apply.
        /// </summary>
        public void Restore(Direct3D11GraphicsContext graphicsContext)
        {
            graphicsContext.PopState();
        }

        #endregion
    }
}
