namespace Autofac.Core.Registration
{
    /// <summary>
    /// Interface for manipulating modules within a registration scope.
    /// </summary>
    public interface IModuleRegistrar
    {
        /// <summary>
        /// Register a module with the registration scope. Note that
        /// unless special handling is in place, this only adds the
        /// module registrations for current _and future_ registered
        /// components. Modules do not act retroactively on previously-
        /// registered components.
        /// </summary>
        /// <param name="module">The module to register.</param>
        /// <returns>A module registrar for further module registrations.</returns>
        IModuleRegistrar RegisterModule(IModule module);
    }
}
