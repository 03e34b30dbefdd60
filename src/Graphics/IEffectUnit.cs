/*
 * Declares the plain data types that effect units and the processor context share. The
 * descriptor's RequiresMipChain and ClearColor are read by the processor context before each pass.
 * The mask settings decide whether a unit uses its own mask or the global one.
 */
using SharpDX;
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11.Compositing
{
    using SeldaVik.Graphics.Direct3D11;

    [ComVisible(false)]
    public class EffectUnitDescriptor
    {
        public bool ContextOnlyOperation;
        public bool RequiresMipChain;
        public bool OutputCustomFormat;
        public int InputTextureSlot;
        public Color4? ClearColor;
    }

    [ComVisible(false)]
    public class EffectUnitMaskProperties
    {
        public bool UseMask;
        public bool InvertMask;
        public Texture2dReadView LocalMask;

        public enum MaskSelectionMode
        {
            Local,
            Global,
        }

        public MaskSelectionMode MaskMode;

        public bool UseLocalMask
        {
            // True only when UseMask is set, MaskMode is Local and LocalMask is not null. For
            // example, UseMask with Local mode but a null LocalMask yields false.
            get { return UseMask && MaskMode == MaskSelectionMode.Local ? LocalMask != null : false; }
        }

        /// <summary>
        /// Default returns this same instance every time, so changes to its public fields are seen
        /// by every caller of Default.
        /// </summary>
        static EffectUnitMaskProperties defaultMaskProps = new EffectUnitMaskProperties();
        public static EffectUnitMaskProperties Default { get { return EffectUnitMaskProperties.defaultMaskProps; } }
    }
}
