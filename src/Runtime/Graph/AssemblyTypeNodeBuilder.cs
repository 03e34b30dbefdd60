using System;
namespace SeldaVik.Runtime.Graph
{
    /// <summary>
    /// A class that provides the ability to create instances of types defined within an assembly.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public sealed class AssemblyTypeNodeBuilder: INodeBuilder
    {
        private readonly INodeInstanceProvider instanceprovider;
        private Type type;
        public AssemblyTypeNodeBuilder(INodeInstanceProvider provider, Type type)
        {
            this.instanceprovider = provider;
            this.type = type;
        }

        public object CreateNode(Guid id, NodeInstanceCreationArguments args)
        {
            // Creation is delegated to the container. The id identifies the instance, and args is
            // ignored for non-generic types.
            return instanceprovider.GetInstance(id, type);
        }
    }
}
