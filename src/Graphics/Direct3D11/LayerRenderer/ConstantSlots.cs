/*
 * Fixed register numbers for renderer constant buffers and for environment and light resources.
 * The constant buffers use slots 8 to 12, within Direct3D 11's 14 constant buffer slots. The
 * resources use slots 80 to 84, within its 128 shader resource slots.
 */
namespace SeldaVik.Graphics.Direct3D11.LayerRenderer
{

    public static class ConstantSlots
    {
        public const int WorldConstantBufferSlot = 11;
        public const int CameraConstantBufferSlot = 12;
        public const int OpacityConstantBufferSlot = 10;
        public const int FrameBufferSizeSlot = 8;
        /// <summary>
        /// Shares slot 10 with OpacityConstantBufferSlot, so a shader stage holds only one of the
        /// two buffers there at a time.
        /// </summary>
        public const int LightInfoConstantBufferSlot = 10;

        /// <summary>
        /// Slots for environment Map
        /// </summary>
        public const int EnvironmentMapTextureSlot = 80;
        public const int IrradianceMapTextureSlot = 81;

        /// <summary>
        /// Slots for Lights
        /// </summary>
        public const int DirectionalLightBufferSlot = 82;
        public const int PointLightBufferSlot = 83;
        public const int SpotLightBufferSlot = 84;

    }
}
