using System.Runtime.InteropServices;

namespace SeldaVik.Core.Input
{
    /// <summary>
    /// Describes drag and drop behavior.
    /// </summary>
    [ComVisible(false)]
    public enum DrapDropOperation
    {
        /// <summary>
        /// Not a drop target.
        /// </summary>
        None,

        /// <summary>
        /// Drop copies the data.
        /// </summary>
        Copy,

        /// <summary>
        /// Drop moves the data and is equivalent to Cut and Paste.
        /// </summary>
        Move,

        /// <summary>
        /// Drop results in a link back to the source.
        /// </summary>
        ShortCut
    }
}
