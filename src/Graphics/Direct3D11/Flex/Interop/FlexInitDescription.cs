/*
 * Holds the settings passed by reference to NvFlexInit, plus a preset for the D3D11 compute path.
 */
using System;

namespace SeldaVik.Graphics.Direct3D11.Flex.Interop
{
    public struct FlexInitDescription
    {
        public int DeviceIndex;
        public bool EnableExtensions;
        public IntPtr RenderDevice;
        public IntPtr RenderContext;
        public IntPtr ComputeContext;
        public bool RunOnRenderContext;
        public ComputeType ComputeType;

        /// <summary>
        /// Expression-bodied, so each read builds a fresh value; a caller can change fields on its
        /// copy without changing later presets.
        /// </summary>
        public static FlexInitDescription Direct3D11 =>
            new FlexInitDescription()
            {
                ComputeType = ComputeType.D3D11,
                DeviceIndex = -1,
                EnableExtensions = true,
                RenderContext = IntPtr.Zero,
                RenderDevice = IntPtr.Zero,
                ComputeContext = IntPtr.Zero,
                RunOnRenderContext = true
            };
    }
}
