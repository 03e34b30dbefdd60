using System;
using System.Collections.Generic;

namespace Autofac.Core.Resolving
{
    /// <summary>
    /// Represents the lookup of a single component instance during a resolve operation.
    /// </summary>
    public interface IInstanceLookup
    {
        /// <summary>
        /// Gets the component registration that this instance is being resolved for.
        /// </summary>
        /// <value>The component registration.</value>
        IComponentRegistration ComponentRegistration { get; }

        /// <summary>
        /// The scope in which instance lookup is beginning.
        /// </summary>
        /// <value>The activation scope.</value>
        ILifetimeScope ActivationScope { get; }

        /// <summary>
        /// Gets the parameters supplied to <see cref="IComponentContext.Resolve(Service, IEnumerable{Parameter})"/>.
        /// </summary>
        /// <value>The parameters.</value>
        IEnumerable<Parameter> Parameters { get; }

        /// <summary>
        /// Raised when an instance lookup is ending.
        /// </summary>
        event EventHandler<InstanceLookupEndingEventArgs> InstanceLookupEnding;

        /// <summary>
        /// Raised when an instance lookup completion task is about to begin.
        /// </summary>
        event EventHandler<InstanceLookupCompletionBeginningEventArgs> CompletionBeginning;

        /// <summary>
        /// Raised when an instance lookup completion task has completed.
        /// </summary>
        event EventHandler<InstanceLookupCompletionEndingEventArgs> CompletionEnding;
    }
}
