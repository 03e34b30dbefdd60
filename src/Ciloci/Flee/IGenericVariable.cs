/*
 * Internal variable abstraction that returns its current value typed as T.
 */
namespace Ciloci.Flee
{
    internal interface IGenericVariable<T>
    {
        T GetValue();
    }
}
