/*
 * Declares a delegate that builds an object of type T from a variable argument array.
 */
namespace Newtonsoft.Json.Serialization
{
    public delegate object ObjectConstructor<T>(params object[] args);
}
