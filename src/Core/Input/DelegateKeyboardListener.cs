/*
 * Adapts four caller-supplied delegates to the IKeyboardListener interface, so a keyboard listener
 * can be built from lambdas instead of a dedicated class. The constructor refuses any null
 * delegate, which lets each callback call its delegate without a null check. Each callback passes
 * its argument object unchanged to the delegate for that slot.
 */
using SeldaVik.Core.Input.Devices;
using System;

namespace SeldaVik.Core.Input
{
    public class DelegateKeyboardListener : IKeyboardListener
    {
        Action<KeyStateEventArgs> keyDownAction;
        Action<KeyPressStateEventArgs> keyPressAction;
        Action<KeyStateEventArgs> keyUpAction;
        Action<KeyStateEventArgs> previewKeyDownAction;

        public DelegateKeyboardListener(Action<KeyStateEventArgs> previewKeyDownAction,
                                        Action<KeyStateEventArgs> keyDownAction,
                                        Action<KeyPressStateEventArgs> keyPressAction,
                                        Action<KeyStateEventArgs> keyUpAction)
        {
            // All four checks run before any field is assigned, so a failed construction leaves no
            // partly filled listener behind.
            if (previewKeyDownAction == null) throw new ArgumentNullException("previewKeyDownAction");
            if (keyDownAction == null) throw new ArgumentNullException("keyDownAction");
            if (keyPressAction == null) throw new ArgumentNullException("keyPressAction");
            if (keyUpAction == null) throw new ArgumentNullException("keyUpAction");


            this.keyDownAction = keyDownAction;
            this.keyPressAction = keyPressAction;
            this.keyUpAction = keyUpAction;
            this.previewKeyDownAction = previewKeyDownAction;
        }

        public void KeyDown(KeyStateEventArgs args)
        {
            keyDownAction(args);
        }

        public void KeyPress(KeyPressStateEventArgs args)
        {
            keyPressAction(args);
        }

        public void KeyUp(KeyStateEventArgs args)
        {
            keyUpAction(args);
        }

        public void PreviewKeyDown(KeyStateEventArgs args)
        {
            previewKeyDownAction(args);
        }
    }
}
