/*
 * Lists the two logical combinators, And and Or, for internal use.
 */
namespace Ciloci.Flee
{
    internal enum AndOrOperation
    {
        And,
        Or
    }
}
