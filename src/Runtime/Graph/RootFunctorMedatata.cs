/*
 * Describes a node by extending NodeMetadata with four public fields: a method, a head flag, a
 * state type and an instance-call flag. Neither constructor sets these fields; both only pass
 * their arguments to the base constructor, so the fields stay null or false until a caller assigns
 * them.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.InteropServices;

using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Reflection;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Runtime.Graph
{
    [ComVisible(false)]
    public class RootFunctorMedatata : NodeMetadata
    {
        public MethodInfo MethodInfo;
        public bool Head;
        public Type StateType;
        public bool instanceCall;

        public RootFunctorMedatata(MetadataAttribute attribute, Type patchType, INodeBuilder nodeBuilder, bool alwaysRun, string systemName) : base(attribute, patchType, nodeBuilder, alwaysRun, systemName)
        {
        }

        public RootFunctorMedatata(MetadataAttribute attribute, Type patchType, INodeBuilder nodeBuilder, bool alwaysRun, string systemName, string subcategory)
            : base(attribute, patchType, nodeBuilder, alwaysRun, systemName, subcategory)
        {
        }
    }
}
