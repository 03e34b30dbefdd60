/*
 * Describes one key event as a key plus a set of modifiers. It also has a writable RemoveKeyPress
 * flag that a handler sets to ask the raiser to suppress the following character event.
 */
using System;

namespace SeldaVik.Core.Input
{
    public sealed class KeyStateEventArgs : EventArgs
    {
        private readonly ModifierKeys modifierKeys;

        public ModifierKeys Modifiers { get { return modifierKeys; } }

        public bool Control { get { return modifierKeys.HasFlag(ModifierKeys.Control); } }
        public bool Alt { get { return modifierKeys.HasFlag(ModifierKeys.Alt); } }
        public bool Shift { get { return modifierKeys.HasFlag(ModifierKeys.Shift); } }

        public InputKey Key { get; private set; }

        public bool RemoveKeyPress { get; set; }

        public KeyStateEventArgs(InputKey key, ModifierKeys modifierKeys)
        {
            Key = key;
            this.modifierKeys = modifierKeys;
        }

        /// <summary>
        /// Compares key and modifiers only and ignores RemoveKeyPress, so Ctrl+S matches Ctrl+S but
        /// not Ctrl+Shift+S. A null argument throws.
        /// </summary>
        public static bool Match(KeyStateEventArgs k1, KeyStateEventArgs k2)
        {
            return k1.Key == k2.Key && k1.modifierKeys == k2.modifierKeys;
        }
    }
}
