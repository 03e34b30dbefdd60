/*
 * Lists how graph links are drawn: straight line, Bezier curve, or node-to-node line.
 */
namespace SeldaVik.Runtime.Graph
{
    public enum LinkStyle
    {
        Line,
        Bezier,
        LineNodeToNode,
    }
}
