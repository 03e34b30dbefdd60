/*
 * Turns node system names into metadata and builds node instances from them, using a TypeRegistry
 * for lookup and an INodeInstanceProvider for construction. TryFindBySystemName picks one of three
 * metadata shapes from the registered type and passes this lister into each NodeMetadata it
 * creates. CreateNode looks up the type and NodeInfo for the metadata's system name and closes
 * generic definitions. It then gets an instance from the provider and, for IMethodAssigner
 * instances, binds a method looked up on the NodeInfo's method type.
 */
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Core.Profiling;
using SeldaVik.Core.Services;
using SeldaVik.Graph.Interface;
using SeldaVik.Graph.Model.Root;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using System;
using System.Collections.Generic;
using System.Reflection;
using SeldaVik.Player.Composition;
using Autofac;
using SeldaVik.Runtime.Graph;

namespace SeldaVik.App.Bootstrapper
{
    [ApplicationService("Node Lister")]
    public class AppNodeLister : IGlobalNodeLister, INodeBuilder
    {
        private ILogger logger;
        private INodeInstanceProvider provider;
        private readonly TypeRegistry typeRegistry;
        Dictionary<string, TypeRegistry.NodeInfo> methodCallData = new Dictionary<string, TypeRegistry.NodeInfo>();       

                
        public AppNodeLister(TypeRegistry typeRegistry, INodeInstanceProvider provider, ILogger logger)
        {                        
            this.provider = provider;            
            this.typeRegistry = typeRegistry;
            this.logger = logger;
        }

        public object CreateNode(Guid uid, NodeInstanceCreationArguments args)
        {
            try
            {
                ProfileTask task = new ProfileTask("Create Node :" + args.Metadata.SystemName);

                Type type = typeRegistry.GetType(args.Metadata.SystemName);
                TypeRegistry.NodeInfo nodeInfo = typeRegistry.GetInfo(args.Metadata.SystemName);
                // A generic definition is closed with the NodeInfo's method type as its single
                // argument when one is set, otherwise with the caller's TypeArguments. For
                // example, RootStatefulOperatorNode<> with method type T becomes
                // RootStatefulOperatorNode<T>. MakeGenericType throws if the argument count does
                // not match the definition.
                if (type.IsGenericTypeDefinition)
                {
                    if (nodeInfo.methodType != typeof(void))
                    {
                        type = type.MakeGenericType(nodeInfo.methodType);
                    }
                    else
                    {
                        type = type.MakeGenericType(args.TypeArguments);
                    }
                }
                
                // The instance is requested by node uid and the fully closed type.
                var nodeInstance = provider.GetInstance(uid, type);
                if (nodeInstance is IMethodAssigner)
                {                    
                    IMethodAssigner assigner = (IMethodAssigner)nodeInstance;        
                   
                    // The lookup is by name only, so the name must identify a single method on the
                    // method type.
                    var methodInfo = nodeInfo.methodType.GetMethod(nodeInfo.methodInfo);
                    
                    if (methodInfo.IsGenericMethodDefinition)
                    {
                        // if we get generic type arguments (most likely from a struct generic node e.g. 
                        // a LayerShaderNode that has an IMaterialLayer as generic argument)
                        methodInfo = methodInfo.MakeGenericMethod(args.TypeArguments);                        
                    }

                    // When the declaring type carries ServiceImporterAttribute, an instance of it
                    // is fetched from the provider under the same uid and becomes the call target.
                    // Otherwise the method is bound without a target object.
                    if (nodeInfo.methodType != typeof(void) && nodeInfo.methodType.GetCustomAttribute<ServiceImporterAttribute>() != null)
                    {
                        var methodInstance = provider.GetInstance(uid, nodeInfo.methodType);
                        assigner.SetMethod(methodInstance, methodInfo);
                    }
                    else
                    {
                        assigner.SetMethod(null, methodInfo);
                    }

                }

                // Timing is logged only when this flag is on, and Program sets it to false.
                if(PlayerConfiguration.ShowNodeCreationTimings)
                    task.LogEnd(logger);

                return nodeInstance;

            }
            catch (Exception)
            {
                throw;
            }
           
        }

        /// <summary>
        /// The checks run in a fixed order, so a type matching several of them gets the first
        /// shape. An explicit RootPatchNodeAttribute comes first, then IMethodAssigner operators,
        /// then plain IRootNodeInstance types. An unregistered name, or a type matching none of
        /// them, yields false and null metadata.
        /// </summary>
        public bool TryFindBySystemName(string systemname, out INodeMetadata metadata)
        {
            if (typeRegistry.Contains(systemname))
            {
                Type type = typeRegistry.GetType(systemname);
                
                var classAttributes = type.GetCustomAttributes(typeof(RootPatchNodeAttribute), false);                
                // Only an attribute declared on the type itself counts, because inherit is false,
                // and exactly one must be present.
                if (classAttributes.Length == 1)
                {                    
                    // This is a root patch/subpatch
                    metadata = new NodeMetadata((RootPatchNodeAttribute)classAttributes[0], typeof(RootPatch), this, new List<IGenericConstraint>());
                    return true;
                }                
                else if(typeof(IMethodAssigner).IsAssignableFrom(type))
                {                    
                    // can be an operator 
                    MetadataAttribute meta = new MetadataAttribute(systemname, "", "");
                    metadata = new NodeMetadata(meta, typeof(RootPatch), this, false, systemname, "");
                    return true;
                }
                else if(typeof(IRootNodeInstance).IsAssignableFrom(type))
                {                    
                    // This is a generic node but derived from IRootNodeInstance
                    RootPatchNodeAttribute attr = new RootPatchNodeAttribute();
                    attr.AlwaysRun = false;
                    attr.Author = "";
                    attr.Category = "";
                    attr.DoNotCollect = false;
                    attr.Header = "";
                    attr.Help = "";
                    // Type.Name keeps the arity suffix of generic definitions, so
                    // RootInputGenericNode<> shows as "RootInputGenericNode`1".
                    attr.Name = type.Name;
                    attr.ShowInList = true;
                    attr.SingleInstance = false;
                    attr.SubCategory = "";
                    attr.SystemName = systemname;
                    attr.Tags = new string[0];
                    metadata = new NodeMetadata(attr, typeof(RootPatch), this, new List<IGenericConstraint>());
                    return true;
                }
                metadata = null;
                return false;
            }

            metadata = null;
            return false;
            
        }
    }
}
