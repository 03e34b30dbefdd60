/*
 * Three converter factory priorities, with High declared first and so valued zero.
 */
namespace SeldaVik.Core
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public enum TypeConverterFactoryPriority
    {
        High,
        Default,
        Low
    }
}
