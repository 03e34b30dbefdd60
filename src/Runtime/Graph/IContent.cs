using SharpDX;
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Graph
{
    /// <summary>
    /// Allows nodes to expose a ui, other than on/off and visual item.
    /// </summary>
    [ComVisible(false)] // not visible to COM components
    public interface IContent
    {
        /// <summary>
        /// Controls how ContentElement is interpreted.
        /// </summary>
        ContentType ContentType { get; }
        object ContentElement { get; }
        RectangleF Bounds { get; }

        /// <summary>
        /// Raised whenever Bounds changes, so hosts can re-layout.
        /// </summary>
        event EventHandler BoundsChanged;
    }
}
