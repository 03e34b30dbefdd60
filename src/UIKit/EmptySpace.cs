/*
 * A blank control that only reserves a w by h area in a layout.
 */
using SharpDX;

namespace SeldaVik.UIKit
{
    public class EmptySpace : SingleControlBase
    {
        public EmptySpace(float w,float h)
        {
            this.Resize(w, h);
        }
    }
}
