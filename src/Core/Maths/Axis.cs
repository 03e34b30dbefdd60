using System.Runtime.InteropServices;
using SeldaVik.Core.Model;


namespace SeldaVik.Core.Maths
{
    /// <summary>
    /// Specifies an single axis.
    /// </summary>
    [ComVisible(false)]
    public enum Axis
    {
        /// <summary>
        /// Specifies the X axis.
        /// </summary>
        X = 0,

        /// <summary>
        /// Specifies the Y axis.
        /// </summary>
        Y = 1,

        /// <summary>
        /// Specifies the Z axis.
        /// </summary>
        Z = 2
    }
}
