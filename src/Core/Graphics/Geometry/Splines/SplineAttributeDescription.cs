/*
 * Pairs a spline data channel with how often its values are stored.
 */
using System;

namespace SeldaVik.Core.Graphics.Geometry.Splines
{
    public struct SplineAttributeDescription
    {
        public SplineAttribute Attribute;
        public SplineAttributeFrequency Frequency;
    }
}
