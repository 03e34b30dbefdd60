/*
 * Extends INodeInstance with a method that hands the instance a container of the given type.
 */
using SeldaVik.Runtime.Graph;

namespace SeldaVik.API
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public interface INodeInstance<TContainer> : INodeInstance 
        where TContainer : INodeContainer
    {
        void AssignContainer(TContainer container);
    }
}
