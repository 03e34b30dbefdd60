/*
 * Public set of nine reasons an expression compile can fail, from syntax errors to invalid
 * formats.
 */
namespace Ciloci.Flee
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public enum CompileExceptionReason
    {
        SyntaxError,
        ConstantOverflow,
        TypeMismatch,
        UndefinedName,
        FunctionHasNoReturnValue,
        InvalidExplicitCast,
        AmbiguousMatch,
        AccessDenied,
        InvalidFormat
    }
}
