/*
 * Three states of a task queue: idle, running or flushing.
 */
namespace SeldaVik.Core.Collections
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public enum TaskQueueState
    {
        Idle,
        Running,
        Flushing
    }
}
