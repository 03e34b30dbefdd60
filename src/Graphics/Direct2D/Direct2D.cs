/*
 * Direct2D helper types: a render callback that receives an ImmediateRenderer, a path callback
 * that writes into a GeometrySink, and three transform modes. The Name attributes give both
 * delegates display names.
 */
using SharpDX.Direct2D1;
using SharpDX.DirectWrite;
using System.Resources;
using SeldaVik.Core.Attributes;
using SeldaVik.Graphics.Direct2D;

namespace SeldaVik.Graphics.Direct2D {
    [Name( "Direct2D Render Function" )]
    public delegate void RenderDelegate( ImmediateRenderer renderer );

    public enum TransformMode {
        Absolute, Relative, RelativeReverse
    }

    [Name( "Direct2D Path item" )]
    public delegate void PathItemDelegate( GeometrySink geometrySink );

}
