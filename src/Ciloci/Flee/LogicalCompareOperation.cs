/*
 * Six internal comparison operators: less, greater, equal, not equal, and both inclusive forms.
 */
namespace Ciloci.Flee
{
    internal enum LogicalCompareOperation
    {
        LessThan,
        GreaterThan,
        Equal,
        NotEqual,
        LessThanOrEqual,
        GreaterThanOrEqual
    }
}
