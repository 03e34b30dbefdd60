/*
 * Keeps an ordered list of presentables and, on each Present call, calls Present on each of them
 * in list order.
 */
using System.Collections.Generic;

namespace SeldaVik.Core.Graphics.Presentation
{
    /// <summary>
    /// Presents every attached presentable, in the order they were attached.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class PresentationService
    {
        private readonly List<IPresentable> presentables = new List<IPresentable>();

        public void Attach(IPresentable presentable)
        {
            // Duplicates are not checked. A presentable attached twice is presented twice per
            // call.
            presentables.Add(presentable);
        }

        public void Detach(IPresentable presentable)
        {
            // List.Remove drops only the first matching entry and does nothing when the
            // presentable is absent.
            presentables.Remove(presentable);
        }

        public void Present()
        {
            // Count is read on every pass, so the loop sees changes that a presentable makes to
            // the list during its own Present.
            for (int i = 0; i < presentables.Count; i++)
            {
                presentables[i].Present();
            }
        }
    }
}
