/*
 * Tests whether it fits a node's metadata and instance, and attaches string parameters to a
 * container.
 */
namespace SeldaVik.API
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public interface IParameterBinder
    {
        bool CanAttach(Runtime.INodeMetadata metadata, INodeInstance instance);
        void Attach(INodeContainer instance, string[] parameters);
    }
}
