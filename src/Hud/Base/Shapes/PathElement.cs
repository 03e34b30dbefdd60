using SharpDX;
using System.Runtime.InteropServices;

namespace SeldaVik.Hud.Base.Shapes
{
    /// <summary>
    /// One segment of a path. It starts where the previous element's To ended.
    /// </summary>
    [ComVisible(false)] // not visible to COM components
    public struct PathElement
    {
        /// <summary>
        /// Kind decides which control points are read. Line uses neither.
        /// </summary>
        public PathElementKind Kind;

        /// <summary>
        /// End position of current path-element ... used by all kinds, has
        /// to be the start position of the subsequent path-element.
        /// </summary>
        public Vector2 To;

        /// <summary>
        /// One controlpoint used by quadratic bezier-curve ( if moved to concent
        /// with To position, the curve is a line if moved away from a imaginary
        /// line ( fron perviousElementPosition to this.To ) the curve moves away
        /// from that line.
        /// </summary>
        public Vector2 ControlPoint1;
        
        /// <summary>
        /// Yet another controlpoint used by cubic bezier-curve. Same ifnfo as
        /// ControlPoint1.
        /// </summary>
        public Vector2 ControlPoint2;
    }
}
