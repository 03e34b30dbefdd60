/*
 * Immutable pairing of a key with the modifier keys that must go with it; both values are fixed at
 * construction and exposed read-only.
 */
namespace SeldaVik.Core.Input
{
    public sealed class KeyboardShortcut
    {
        private readonly InputKey inputKey;
        private readonly ModifierKeys modifierKeys;

        public InputKey InputKey { get { return inputKey; } }
        public ModifierKeys ModifierKey { get { return modifierKeys; } }

        public KeyboardShortcut(InputKey inputKey, ModifierKeys modifierKeys)
        {
            this.inputKey = inputKey;
            this.modifierKeys = modifierKeys;
        }
    }
}
