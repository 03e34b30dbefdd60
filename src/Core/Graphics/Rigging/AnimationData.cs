using System.Collections.Generic;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Maths.Animation;
using SharpDX;

namespace SeldaVik.Core.Graphics.Rigging
{
    /// <summary>
    /// Stores animation keyframes and metadata.
    /// </summary>
    public class AnimationData
    {
        // Dictionary for all translation animations
        public Dictionary<string, GenericAnimationCurve<Vector3>> Translations;

        // Dictionary for all rotation animations
        public Dictionary<string, GenericAnimationCurve<Quaternion>> Rotations;

        // Start of the animation
        public float StartTime;

        // End of the animation in seconds
        public float EndTime;
    }
}
