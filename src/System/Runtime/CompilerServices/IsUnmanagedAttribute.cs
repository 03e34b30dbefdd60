namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Used to indicate to the compiler that a type parameter or type
    /// constraint must be an unmanaged type.
    /// </summary>
    internal sealed class IsUnmanagedAttribute : Attribute
    {
    }
}
