/*
 * An expression whose Evaluate result comes back untyped, as object.
 */
namespace Ciloci.Flee
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public interface IDynamicExpression : IExpression
    {
        object Evaluate();
    }
}
