/*
 * The two slots, Begin and End, that a project load task can choose.
 */
namespace SeldaVik.Core.Application
{
    public enum LoadTaskOrder
    {
        Begin,
        End
    }
}
