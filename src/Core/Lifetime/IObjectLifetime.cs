/*
 * Lifetime state for an object: deletion marking, a Created flag, an Age, and a Step method that
 * takes a float dt.
 */
using System.Runtime.InteropServices;

namespace SeldaVik.Core.Lifetime
{
    [ComVisible(false)]
    public interface IObjectLifetime
    {
        void MarkForDeletion();
        bool MarkedForDeletion { get; }
        bool Created { get; }
        float Age { get; }

        void Step(float dt);
    }
}
