using SharpDX;

namespace SeldaVik.UIKit
{
    /// <summary>
    /// a control that doesnt do anything.
    /// </summary>
    public class Empty : SingleControlBase
    {

        /// <summary>
        /// Placeholder control that only occupies the given bounds.
        /// </summary>
        public Empty(RectangleF bounds)
        {
            Bounds = bounds;
        }
        public Empty(float width,float height) : this(new RectangleF( 0,0, width, height))
        {
            
        }
    }
}
