/*
 * Named state, tagged Name("control"), that exposes the FlareControl it is attached to.
 */
using System.Runtime.InteropServices;
using SeldaVik.Core.Attributes;

namespace SeldaVik.Core.Input
{
    [ComVisible(false)]
    [Name("control")]
    public interface IFlareControlState : INamed
    {
        FlareControl AttachedControl { get; }
    }
}
