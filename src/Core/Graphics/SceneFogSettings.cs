/*
 * Fog parameters: a color, the distance at which fog starts, a density, and a factor converting
 * depth to distance.
 */
using SeldaVik.Core.Attributes;
using SharpDX;
using System.Windows.Markup;

namespace SeldaVik.Core.Graphics
{
    public struct SceneFogSettings
    {
        public Color4 Color;

        public float StartDistance;

        public float Density;

        public float DepthToDistanceFoctor;
    }
}
