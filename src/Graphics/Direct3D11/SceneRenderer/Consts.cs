using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    /// <summary>
    /// Render path identifiers. Each int must match the string of the same name below.
    /// </summary>
    [ComVisible(false)] // not visible to COM components
    public static class Consts
    {
        /// <summary>
        /// Simple unlit
        /// </summary>
        public const int Unlit_RenderPath = 19;
        /// <summary>
        /// Values are not contiguous. Treat them as identifiers, not as array indices.
        /// </summary>
        public const int ForwardSimple_RenderPath = 20;

        /// <summary>
        /// more-or-less Cent-Engine style deferred pipeline.
        /// </summary>
        public const int Deffered_RenderPath = 2;

        /// <summary>
        /// Forward (linear space) pbr using the TechHeaven pbr library.
        /// </summary>
        public const int ForwardPbr_RenderPath = 1;


        /// <summary>
        /// String forms of the ids above, for places that need a string constant. Change each
        /// together with its int.
        /// </summary>
        public const string Unlit_RenderPathS = "19";
        public const string ForwardSimple_RenderPathS = "20";
        public const string Deffered_RenderPathS = "2";
        public const string ForwardPbr_RenderPathS = "1";
    }
}
