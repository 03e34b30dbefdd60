using System;
using System.Collections.Generic;

namespace Autofac.Core
{
    /// <summary>
    /// A source for component registrations.
    /// </summary>
    public interface IRegistrationSource
    {
        /// <summary>
        /// Retrieve registrations for an unregistered service, to be used
        /// by the container. 
        /// </summary>
        /// <param name="service">The service that was requested.</param>
        /// <param name="registrationAccessor">A function that will return existing 
        /// registrations for a service.</param>
        /// <returns>Registrations providing the service.</returns>
        IEnumerable<IComponentRegistration> RegistrationsFor(Service service, Func<Service, IEnumerable<IComponentRegistration>> registrationAccessor);

        /// <summary>
        /// Gets a value indicating whether this registration source is an 
        /// adapter for other registrations.
        /// </summary>
        /// <value>
        /// <see langword="true" /> for adapting registration sources; otherwise, <see langword="false" />.
        /// </value>
        bool IsAdapterForIndividualComponents { get; }
    }
}
