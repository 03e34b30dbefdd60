/*
 * A log source that event sinks are attached to and detached from.
 */
namespace SeldaVik.Core.Application
{
    public interface ILogSource
    {
        void AttachSink(ILogEventSink sink);
        void DetachSink(ILogEventSink sink);
    }
}
