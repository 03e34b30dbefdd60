/*
 * Delegate that returns a T from an owner object, a context and a variable collection.
 */
namespace Ciloci.Flee
{
    internal delegate T ExpressionEvaluator<T>(object owner, ExpressionContext context, VariableCollection variables);
}
