/*
 * Carries one raw keyboard event: the virtual key code and whether the key went down (true) or up
 * (false).
 */
using System;

namespace WDADesktopService.RawInput
{
    public class KeyPressedEventArg : EventArgs
    {
        public KeyPressedEventArg(int vKey, bool isPressed)
        {
            this.VKey = vKey;
            this.IsPressed = isPressed;
        }

        /// <summary>
        /// Virtual key code, castable to System.Windows.Forms.Keys
        /// </summary>
        public int VKey { get; }

        /// <summary>
        /// True on key-down, false on key-up
        /// </summary>
        public bool IsPressed { get; }
    }
}
