/*
 * Maps system names, pin names and closed type names, each from string to string.
 */
namespace SeldaVik.Core.Application
{
    public interface IVersionRenamer
    {
        string GetSystemName(string systemName);

        string GetPinName(string systemName, string pinName);

        string GetClosedType(string type);
    }
}
