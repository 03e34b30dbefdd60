using System;

namespace Autofac.Core
{
    /// <summary>
    /// Records that a service is tied to a run-time type.
    /// </summary>
    public interface IServiceWithType
    {
        /// <summary>
        /// Gets the type of the service.
        /// </summary>
        /// <value>The type of the service.</value>
        Type ServiceType { get; }

        /// <summary>
        /// Create a copy of the service with a different service type.
        /// </summary>
        /// <param name="newType">The new type of the service.</param>
        /// <returns>A service of the provided type.</returns>
        Service ChangeType(Type newType);
    }
}
