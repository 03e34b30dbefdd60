/*
 * Splits track evaluation into an untyped Update step bound to a track and a property, and a typed
 * lookup that returns the value at a time under a play mode.
 */
namespace SeldaVik.Runtime.Timeliner
{
    public interface ITrackEvaluator
    {
        void Update(float time);
        ITrack Track { get; }
        NodeProperty Property { get; }
    }

    public interface ITrackEvaluator<T>
    {
        T GetValue(float time,PlayMode playMode);
    }
}
