using System;
using System.Collections.Generic;

namespace Autofac.Core
{
    /// <summary>
    /// Activates new instances of a given type.
    /// </summary>
    public interface IInstanceActivator : IDisposable
    {
        /// <summary>
        /// Create a new instance or return an existing one.
        /// </summary>
        /// <param name="context">The component context in which the instance should be created.</param>
        /// <param name="parameters">Parameters for the instance.</param>
        /// <returns>A new instance.</returns>
        object ActivateInstance(IComponentContext context, IEnumerable<Parameter> parameters);

        /// <summary>
        /// The most-specific type that limits what the activator can create.
        /// </summary>
        /// <value>The limit type.</value>
        Type LimitType { get; }
    }
}
