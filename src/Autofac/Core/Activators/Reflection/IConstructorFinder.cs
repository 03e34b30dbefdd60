using System;
using System.Reflection;

namespace Autofac.Core.Activators.Reflection
{
    /// <summary>
    /// Retrieves the collection of constructors that should be considered for
    /// use by a <see cref="ReflectionActivator"/>.
    /// </summary>
    /// <remarks>
    /// <para>
    /// The constructor finder works in combination with an <see cref="IConstructorSelector"/>.
    /// Once the collection of constructors is retrieved by the constructor finder, it is
    /// passed to the <see cref="IConstructorSelector"/> which attempts to locate one and
    /// only one "best" constructor to use when the component is constructed.
    /// </para>
    /// </remarks>
    /// <seealso cref="ReflectionActivator"/>
    /// <seealso cref="IConstructorSelector"/>
    public interface IConstructorFinder
    {
        /// <summary>
        /// Gets the constructors from a given type.
        /// </summary>
        /// <param name="targetType">Type of the target.</param>
        /// <returns>The collection of constructors from the given type.</returns>
        ConstructorInfo[] FindConstructors(Type targetType);
    }
}
