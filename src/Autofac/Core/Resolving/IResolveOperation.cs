using System;
using System.Collections.Generic;

namespace Autofac.Core.Resolving
{
    /// <summary>
    /// Describes a group of related instance lookups that produce a single
    /// requested object.
    /// </summary>
    public interface IResolveOperation
    {
        /// <summary>
        /// Starts an instance lookup in a lifetime scope, making use of shared
        /// activations.
        /// </summary>
        /// <returns>An instance.</returns>
        object GetOrCreateInstance(ISharingLifetimeScope currentOperationScope, IComponentRegistration registration, IEnumerable<Parameter> parameters);

        /// <summary>
        /// Raised when the current operation is ending.
        /// </summary>
        event EventHandler<ResolveOperationEndingEventArgs> CurrentOperationEnding;

        /// <summary>
        /// Raised when an instance lookup has just begun.
        /// </summary>
        event EventHandler<InstanceLookupBeginningEventArgs> InstanceLookupBeginning;
    }
}
