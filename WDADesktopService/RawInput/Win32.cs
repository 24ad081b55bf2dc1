/*
 * The user32 calls behind raw keyboard input: registering for raw input and device
 * notifications, reading a WM_INPUT record, and listing the raw input devices.
 */
using System;
using System.Runtime.InteropServices;

namespace WDADesktopService.RawInput
{
    internal static class Win32
    {
        /// <summary>
        /// Returned as a UINT by the raw input calls when they fail
        /// </summary>
        internal const uint Failed = unchecked((uint)-1);

        [DllImport("user32.dll", SetLastError = true)]
        internal static extern IntPtr RegisterDeviceNotification(IntPtr hRecipient, IntPtr notificationFilter, DeviceNotification flags);

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool UnregisterDeviceNotification(IntPtr handle);

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool RegisterRawInputDevices(Rawinputdevice[] pRawInputDevice, uint uiNumDevices, uint cbSize);

        [DllImport("user32.dll", SetLastError = true)]
        internal static extern uint GetRawInputData(IntPtr hRawInput, DataCommand uiCommand, IntPtr pData, ref uint pcbSize, uint cbSizeHeader);

        [DllImport("user32.dll", SetLastError = true)]
        internal static extern uint GetRawInputDeviceList(IntPtr pRawInputDeviceList, ref uint puiNumDevices, uint cbSize);

        /// <summary>
        /// For RIDI_DEVICENAME, pcbSize counts characters, not bytes
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "GetRawInputDeviceInfoW", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern uint GetRawInputDeviceInfo(IntPtr hDevice, RawInputDeviceInfo uiCommand, IntPtr pData, ref uint pcbSize);
    }
}
