/*
 * Sealed keyboard reader that adds nothing to RawKeyboard. The constructor passes the window
 * handle and the foreground-only flag unchanged to the base.
 */
using System;
using Microsoft.WirelessDisplay.SharedLibrary.Logging;

namespace WDADesktopService.RawInput
{
    /// <summary>
    /// interprets WM_INPUT messages for keyboard input
    /// </summary>
    public sealed class RawKeyboardGlobal : RawKeyboard
    {
        #region Constructors
        public RawKeyboardGlobal(IntPtr handle, bool captureOnlyInForeground) : base(handle, captureOnlyInForeground)
        {
        }
        #endregion // Constructors
    }
}
