/*
 * Builds one Direct3D 11.1 blend state per logic operation value 0 to 15 on the given device when
 * constructed. The states are kept in an array indexed by that value and handed out through
 * GetState, and Dispose releases every state in the array.
 */
using System;
using SeldaVik.Core;
using SharpDX.Direct3D11;
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11
{
    [ComVisible(false)]
    public class LogicalBlendStates : IDisposable
    {
        /// <summary>
        /// Slot i holds the state whose logic operation is (LogicOperation)i; only the constructor
        /// fills it.
        /// </summary>
        BlendState[] defaultStates;

        public LogicalBlendStates(Device1 device)
        {
            if (device == null)
                throw new ArgumentNullException("device");

            defaultStates = new BlendState[16];
            var desc = new BlendStateDescription1()
            {
                AlphaToCoverageEnable = false,
                IndependentBlendEnable = false
            };
            // Blending stays off while the logic operation is on, since Direct3D 11.1 does not
            // allow both on one render target; the blend fields are left at a pass-through
            // One/Zero add.
            var rt = new RenderTargetBlendDescription1()
            {
                IsBlendEnabled = false,
                IsLogicOperationEnabled = true,
                AlphaBlendOperation = BlendOperation.Add,
                BlendOperation = BlendOperation.Add,
                DestinationAlphaBlend = BlendOption.Zero,
                DestinationBlend = BlendOption.Zero,
                RenderTargetWriteMask = ColorWriteMaskFlags.All,
                SourceAlphaBlend = BlendOption.One,
                SourceBlend = BlendOption.One,
            };

            for (int i = 0; i < 16; i++)
            {
                // rt is a struct, so each pass copies its current LogicOperation into every target
                // slot before the state is created; for example, i = 3 yields the state stored at
                // slot 3.
                rt.LogicOperation = (LogicOperation)i;
                desc = desc.ApplyToAllTargets1(ref rt);
                defaultStates[i] = new BlendState1(device, desc);
            }
        }

        public BlendState GetState(LogicOperation preset)
        {
            // A preset value outside 0 to 15 throws IndexOutOfRangeException.
            return defaultStates[(int)preset];
        }

        public void Dispose()
        {
            Utilities.SafeDisposeAll(defaultStates);
        }
    }
}
