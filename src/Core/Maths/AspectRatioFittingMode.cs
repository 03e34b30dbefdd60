/*
 * How content is fitted to another aspect ratio: crop, letterbox, or fit within the width or
 * height.
 */
using System.Runtime.InteropServices;

namespace SeldaVik.Core.Maths
{
    [ComVisible(false)]
    public enum AspectRatioFittingMode
    {
        Crop = 0,
        LetterBox = 1,
        WithinWidth = 2,
        WithinHeight = 3
    }
}
