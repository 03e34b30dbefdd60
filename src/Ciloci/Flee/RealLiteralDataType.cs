/*
 * Public choice of Single, Double or Decimal as the type of a real literal.
 */
namespace Ciloci.Flee
{
    using System;

    [System.Runtime.InteropServices.ComVisible(false)]
    public enum RealLiteralDataType
    {
        Single,
        Double,
        Decimal
    }
}
