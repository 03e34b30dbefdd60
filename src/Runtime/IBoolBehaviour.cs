using System.Runtime.InteropServices;

namespace SeldaVik.Runtime
{
    /// <summary>
    /// Exposes the current behaviour and allows it to be changed.
    /// </summary>
    [ComVisible(false)] // not visible to COM components
    public interface IBoolBehaviour
    {
        BoolBehaviour Behaviour { get; }

        void SetBehaviour(BoolBehaviour behaviour);
    }
}
