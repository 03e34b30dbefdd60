/*
 * Member values equal the sample count, so (int)Four gives 4 samples per pixel.
 */
using System.Runtime.InteropServices;

namespace SeldaVik.Core.Graphics
{
    [ComVisible(false)]
    public enum MsaaSampleCount
    {
        One = 1,
        Two = 2,
        Four = 4,
        Eight = 8
    }
}
