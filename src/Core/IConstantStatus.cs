/*
 * Reports through a single bool whether something is constant.
 */
namespace SeldaVik.Core
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public interface IConstantStatus
    {
        bool IsConstant { get; }
    }
}
