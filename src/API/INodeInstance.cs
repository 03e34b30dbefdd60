/*
 * Declares an empty public interface with no members, hidden from COM.
 */
namespace SeldaVik.API
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public interface INodeInstance
    {
    }
}
