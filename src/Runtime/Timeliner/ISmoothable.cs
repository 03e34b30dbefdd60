/*
 * Smooths one keyframe, or the whole target when none is given, by a scale, and reports the
 * smoothing amount.
 */
namespace SeldaVik.Runtime.Timeliner
{
    public interface ISmoothable 
    {
        void Smooth(Keyframe k,float scale);
        void Smooth(float scale);

        float SmoothAmount { get; }
    }
}
