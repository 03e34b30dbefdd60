/*
 * Declares a sealed class that has no members.
 */
namespace SeldaVik.Core.Input
{
    public sealed class DialogService
    {
    }
}
