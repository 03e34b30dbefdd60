/*
 * Holds the timeline enums for play mode, Bezier handle units and track kinds, plus the signature
 * of smoothing functions.
 */
using System;

namespace SeldaVik.Runtime.Timeliner
{
    public enum PlayMode
    {
        Once,
        Loop,
        PingPong,
    }

    public enum BezierHandleUnit
    {
        Undefined,
        Absolute,
        Relative,
        Normalized
    }

    public enum TrackType
    {
        Boolean,
        Integer,
        String,
        FloatBezier,
        Composite
    }

    /// <summary>
    /// Takes the current value, nullable left and right neighbours and a scale, and returns a pair
    /// of values; TValue must be a struct so that TValue? is a Nullable.
    /// </summary>
    public delegate Tuple<TValue,TValue> SmoothFunctionDelegate<TValue>(TValue current,TValue? left,TValue? right,float scale) where TValue : struct;
}
