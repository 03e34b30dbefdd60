/*
 * Lists six internal binary arithmetic operators, from addition through power.
 */
namespace Ciloci.Flee
{
    internal enum BinaryArithmeticOperation
    {
        Add,
        Subtract,
        Multiply,
        Divide,
        Mod,
        Power
    }
}
