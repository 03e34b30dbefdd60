/*
 * Reads an assembly out of a NodeListerSource and turns each matching exported type into a
 * NodeMetadata bound to patch type P, whose builder later asks the instance provider for that
 * type. A type matches only if it is assignable to N, is a concrete class, is not an open generic
 * definition, and carries attribute A. Sources that do not hold an Assembly give an empty list.
 */
using SeldaVik.Core;
using SeldaVik.Core.Model.Graph;
using SeldaVik.Core.Reflection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SeldaVik.API;
namespace SeldaVik.Runtime.Graph
{
    /// <summary>
    /// A class that lists the node types exported by an assembly and creates their metadata, using an IOC container to build instances.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public abstract class AssemblyNodeLister<P, N, A>: INodeLister
        where P: IPatch
        where N: INodeInstance
        where A: NodeAttribute
    {
        private AssemblyLister lister;
        private INodeInstanceProvider instanceprovider;
        /// <summary>
        /// Creates a new AssemblyNodeLister instance.
        /// </summary>
        /// <param name="lister">Lister to use when searching for nodes</param>
        /// <param name="provider">IOC container instance</param>
        public AssemblyNodeLister(AssemblyLister lister, INodeInstanceProvider provider)
        {
            this.instanceprovider = provider;
            this.lister = lister;
        }

        public IReadOnlyList<INodeMetadata> Process(NodeListerSource source)
        {
            List<INodeMetadata> list = new List<INodeMetadata>();
            // When the source wraps something other than an Assembly, nothing is listed and the
            // empty list is returned.
            if (source.TryGetObject(out Assembly s))
            {
                // Any exception thrown while scanning ends the loop, and the metadata added before
                // it is still returned.
                try
                {
                    foreach (Type type in s.GetExportedTypes().Where(t =>
                        {
                            if (typeof(N).IsAssignableFrom(t)
                                && t.IsConcreteClass() && !t.IsGenericTypeDefinition)
                            {
                                return t.HasAttribute<A>();
                            }
                            return false;
                        }))
                    {
                        // The filter already required A, so this finds the attribute rather than
                        // the default.
                        A a = type.GetAttributeOrDefault<A>(default);
                        AssemblyTypeNodeBuilder builder = new AssemblyTypeNodeBuilder(instanceprovider, type);
                        NodeMetadata metadata = new NodeMetadata(a, typeof(P), builder);
                        // All custom attributes of the type, A included, are kept on the metadata.
                        metadata.AdditionalAttributes = type.GetCustomAttributes().ToArray();
                        list.Add(metadata);
                    }
                }
                catch
                {

                }
            }

            return list;
        }
    }
}
