/*
 * An expression whose Evaluate returns its result typed as T.
 */
namespace Ciloci.Flee
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public interface IGenericExpression<T> : IExpression
    {
        T Evaluate();
    }
}
