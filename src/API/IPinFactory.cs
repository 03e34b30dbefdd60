/*
 * Deletes pin instances, with begin and end calls around bulk changes.
 */
namespace SeldaVik.API
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public interface IPinFactory
    {
        void BeginBulkUpdate();
        void EndBulkUpdate();
        void DeletePin(Runtime.Graph.IPinInstance pin);
    }
}
