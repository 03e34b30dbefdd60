/*
 * Stacks elementCount LabelStatus rows vertically and tags each with its row index in UserData.
 * All rows are added inside one suspended layout.
 */
using SeldaVik.Hud.Base.Layout;
using SharpDX;

namespace SeldaVik.UIKit
{
    /// <summary>
    /// a grid of <see cref="LabelStatus"/>
    /// </summary>
    public class LabelStatusGrid : StackPanel<LabelStatus>
    {
        public LabelStatusGrid(Vector2 origin, int elementCount) : base(origin, Orientation.Vertical)
        {
            SuspendLayout();
            for (int i = 0; i < elementCount; i++)
            {
                var g = new LabelStatus(Vector2.Zero);
                g.UserData = i;
                AddChild(g);
            }
            ResumeLayout(true);
        }
    }
}
