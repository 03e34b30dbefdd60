/*
 * Offers a non-generic form of the generic container, whose children are plain IUIElement
 * instances.
 */
namespace SeldaVik.UIKit
{
    using SharpDX;

    [System.Runtime.InteropServices.ComVisible(false)]public class ControlContainer : ControlContainer<IUIElement>
    {
        public ControlContainer(RectangleF bounds) : base(bounds)
        {
            
        }
    }
}
