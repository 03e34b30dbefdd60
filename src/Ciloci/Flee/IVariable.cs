/*
 * Internal variable that can clone itself and exposes its type and its boxed value.
 */
namespace Ciloci.Flee
{
    using System;

    internal interface IVariable
    {
        IVariable Clone();
        System.Type VariableType { get; }
        object ValueAsObject { get; set; }
    }
}
