using System;
namespace SeldaVik.Runtime.Graph
{
    /// <summary>
    /// A class that provides the ability to create instances of types defined within an assembly.<br />
    /// If the type is a generic, it provides an instance of the type.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public sealed class AssemblyGenericTypeNodeBuilder : INodeBuilder
    {
        private readonly INodeInstanceProvider instanceprovider;
        private Type type;
        /// <summary>
        /// Generate an instance.
        /// </summary>
        /// <param name="provider">IOC container instance provider</param>
        /// <param name="type">Type of operator</param>
        public AssemblyGenericTypeNodeBuilder(INodeInstanceProvider provider, Type type)
        {
            this.instanceprovider = provider;
            this.type = type;
        }
        /// <summary>
        /// IOC container operator instance builder.
        /// </summary>
        /// <param name="id">Instance unique identification ID</param>
        /// <param name="args">Generic parameter array</param>
        /// <returns>Generic instance</returns>
        public object CreateNode(Guid id, NodeInstanceCreationArguments args)
        {
            // type is expected to be an open generic definition. args.TypeArguments must match its
            // generic parameter count, otherwise MakeGenericType throws.
            return instanceprovider.GetInstance(id, type.MakeGenericType(args.TypeArguments));
        }
    }
}
