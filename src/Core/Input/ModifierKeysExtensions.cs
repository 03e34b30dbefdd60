using System.Runtime.InteropServices;

namespace SeldaVik.Core.Input
{
    [ComVisible(false)]
    public static class ModifierKeysExtensions
    {
        /// <summary>
        /// Step multiplier for value drags and arrow keys: Shift makes steps 10 times coarser,
        /// Control 10 times finer; with both held they cancel out.
        /// </summary>
        public static float GetMultiplier(this ModifierKeys modifierKeys)
        {
            float multiplier = 1f;
            if (modifierKeys.HasFlag(ModifierKeys.Shift))
            {
                multiplier *= 10f;
            }
            if (modifierKeys.HasFlag(ModifierKeys.Control))
            {
                multiplier *= 0.1f;
            }
            return multiplier;
        }
    }
}
