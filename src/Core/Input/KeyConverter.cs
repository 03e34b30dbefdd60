/*
 * Translates between Windows Forms key values and the engine's InputKey and ModifierKeys types
 * using integer casts and flag tests. It also builds KeyStateEventArgs from WinForms key event
 * arguments.
 */
using System.Linq;
using System.Windows.Forms;

namespace SeldaVik.Core.Input
{
    public static class KeyConverter
    {
        /// <summary>
        /// Casts a Windows Forms virtual-key code to InputKey, so InputKey values have to match
        /// the virtual-key codes of System.Windows.Forms.Keys.
        /// </summary>
        public static InputKey AsInputKey(this Keys inputKey)
        {
            return (InputKey)(int)inputKey;
        }

        public static Keys AsWindowsKey(this InputKey inputKey)
        {
            return (Keys)(int)inputKey;
        }

        /// <summary>
        /// Strips the ModifierKeys from Keys
        /// </summary>
        public static InputKey CommandKey(this Keys inputKey)
        {
            // Keys stores the modifiers as high-order flags above the key code, so clearing
            // Control, Shift and Alt leaves the bare key: Ctrl+Shift+S becomes S.
            return (inputKey & ~Keys.Control & ~Keys.Shift & ~Keys.Alt).AsInputKey();
        }

        public static ModifierKeys GetModifierKeys(this Keys keys)
        {
            int modifier = 0;
            // Each modifier is tested on its own and OR-ed in, so combinations survive:
            // Keys.Control | Keys.Shift gives ModifierKeys.Control | ModifierKeys.Shift.
            modifier |= ((keys & Keys.Control) == 0) ? 0 : (int)ModifierKeys.Control;
            modifier |= ((keys & Keys.Shift) == 0) ? 0 : (int)ModifierKeys.Shift;
            modifier |= ((keys & Keys.Alt) == 0) ? 0 : (int)ModifierKeys.Alt;
            return (ModifierKeys)modifier;
        }

        public static KeyStateEventArgs GetKeyState(this PreviewKeyDownEventArgs e)
        {
            return new KeyStateEventArgs(e.KeyCode.AsInputKey(), e.Modifiers.GetModifierKeys());
        }

        public static KeyStateEventArgs GetKeyState(this KeyEventArgs e)
        {
            return new KeyStateEventArgs(e.KeyCode.AsInputKey(), e.Modifiers.GetModifierKeys());
        }
    }
}
