namespace Autofac.Core.Activators.Reflection
{
    /// <summary>
    /// Selects the most appropriate constructor to use from the constructors
    /// given by an <see cref="IConstructorFinder"/>.
    /// </summary>
    /// <remarks>
    /// <para>
    /// The constructor selector works in combination with an <see cref="IConstructorFinder"/>.
    /// The constructor finder is responsible for locating the constructors for the available
    /// services and parameters, which are later passed to the constructor selector for the
    /// decision of which constructor is the best to use.
    /// </para>
    /// </remarks>
    /// <seealso cref="IConstructorFinder"/>
    public interface IConstructorSelector
    {
        /// <summary>
        /// Selects the best constructor binding from the ones passed in.
        /// </summary>
        /// <param name="constructorBindings">The constructor bindings to select from.</param>
        /// <returns>
        /// The best candidate to use to instantiate the component.
        /// </returns>
        ConstructorParameterBinding SelectConstructorBinding(ConstructorParameterBinding[] constructorBindings);
    }
}
