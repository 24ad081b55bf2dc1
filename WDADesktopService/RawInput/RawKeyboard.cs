/*
 * Reads raw keyboard input for one window. The constructor registers the window for the generic
 * desktop keyboard usage, in the background too unless only foreground capture is asked for.
 * ProcessRawInput reads the record behind a WM_INPUT handle and, for keyboard input whose key
 * passes the KeysForEvent filter, raises KeyPressedEvent with the virtual key and whether it went
 * down or up. EnumerateDevices counts the keyboards in the raw input device list.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.WirelessDisplay.SharedLibrary.Logging;

namespace WDADesktopService.RawInput
{
    /// <summary>
    /// interprets WM_INPUT messages for keyboard input
    /// </summary>
    public class RawKeyboard
    {
        #region Fields

        private const string logFlag = "----RawKeyboard";

        // RAWKEYBOARD.Flags bit set when the key went up
        private const ushort RI_KEY_BREAK = 0x01;

        #endregion

        public delegate void KeyPressedEventHandler(object sender, KeyPressedEventArg e);

        /// <summary>
        /// Raised for every keyboard input that passes the KeysForEvent filter
        /// </summary>
        public event KeyPressedEventHandler KeyPressedEvent;

        /// <summary>
        /// Number of keyboards found by the last EnumerateDevices
        /// </summary>
        public int NumberOfKeyboards { get; private set; }

        /// <summary>
        /// Only these keys are reported; null or empty reports all keys
        /// </summary>
        public List<Keys> KeysForEvent { get; set; }

        public RawKeyboard(IntPtr hwnd, bool captureOnlyInForeground)
        {
            var rid = new Rawinputdevice[1];
            rid[0].usUsagePage = HidUsagePage.GENERIC;
            rid[0].usUsage = HidUsage.Keyboard;
            rid[0].dwFlags = captureOnlyInForeground ? RawInputDeviceFlags.NONE : RawInputDeviceFlags.INPUTSINK;
            rid[0].hwndTarget = hwnd;

            // A failed registration is logged only; the window then simply gets no key input.
            if (!Win32.RegisterRawInputDevices(rid, (uint)rid.Length, (uint)Marshal.SizeOf<Rawinputdevice>()))
            {
                ModernLogging.Error(logFlag, $"RegisterRawInputDevices failed, error {Marshal.GetLastWin32Error()}.");
            }
        }

        /// <summary>
        /// Counts the keyboards in the raw input device list. When the list cannot be read the
        /// previous count is kept.
        /// </summary>
        public void EnumerateDevices()
        {
            var entrySize = (uint)Marshal.SizeOf<Rawinputdevicelist>();
            uint deviceCount = 0;

            if (Win32.GetRawInputDeviceList(IntPtr.Zero, ref deviceCount, entrySize) != 0)
            {
                ModernLogging.Error(logFlag, $"GetRawInputDeviceList failed, error {Marshal.GetLastWin32Error()}.");
                return;
            }

            var keyboards = 0;
            if (deviceCount != 0)
            {
                var buffer = Marshal.AllocHGlobal((int)(deviceCount * entrySize));
                try
                {
                    var listed = Win32.GetRawInputDeviceList(buffer, ref deviceCount, entrySize);
                    if (listed == Win32.Failed)
                    {
                        // Also reached when a device arrived between the two calls; the
                        // WM_DEVICECHANGE that follows enumerates again.
                        ModernLogging.Error(logFlag, $"GetRawInputDeviceList failed, error {Marshal.GetLastWin32Error()}.");
                        return;
                    }

                    for (var i = 0; i < listed; i++)
                    {
                        var device = Marshal.PtrToStructure<Rawinputdevicelist>(IntPtr.Add(buffer, (int)(i * entrySize)));
                        if (device.dwType == DeviceType.RimTypekeyboard)
                        {
                            keyboards++;
                            ModernLogging.Debug(logFlag, $"Keyboard {keyboards}: {RawKeyboard.GetDeviceName(device.hDevice)}");
                        }
                    }
                }
                finally
                {
                    Marshal.FreeHGlobal(buffer);
                }
            }

            this.NumberOfKeyboards = keyboards;
            ModernLogging.Debug(logFlag, $"NumberOfKeyboards: {keyboards}");
        }

        /// <summary>
        /// Reads the raw input record behind a WM_INPUT LParam and reports keyboard input.
        /// </summary>
        public void ProcessRawInput(IntPtr hRawInput)
        {
            var headerSize = (uint)Marshal.SizeOf<Rawinputheader>();
            uint size = 0;

            // The first call only asks for the size of the record.
            if (Win32.GetRawInputData(hRawInput, DataCommand.RID_INPUT, IntPtr.Zero, ref size, headerSize) != 0 || size == 0)
            {
                ModernLogging.Error(logFlag, $"GetRawInputData size failed, error {Marshal.GetLastWin32Error()}.");
                return;
            }

            // A keyboard record is shorter than InputData (whose union is as big as its mouse
            // part), so the buffer is made big enough for both.
            InputData input;
            var buffer = Marshal.AllocHGlobal(Math.Max((int)size, Marshal.SizeOf<InputData>()));
            try
            {
                if (Win32.GetRawInputData(hRawInput, DataCommand.RID_INPUT, buffer, ref size, headerSize) != size)
                {
                    ModernLogging.Error(logFlag, $"GetRawInputData failed, error {Marshal.GetLastWin32Error()}.");
                    return;
                }

                input = Marshal.PtrToStructure<InputData>(buffer);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }

            if (input.header.dwType != DeviceType.RimTypekeyboard)
            {
                return;
            }

            var vKey = (int)input.data.keyboard.VKey;
            var filter = this.KeysForEvent;
            if (filter != null && filter.Count != 0 && !filter.Contains((Keys)vKey))
            {
                return;
            }

            var isPressed = (input.data.keyboard.Flags & RI_KEY_BREAK) == 0;
            this.KeyPressedEvent?.Invoke(this, new KeyPressedEventArg(vKey, isPressed));
        }

        /// <summary>
        /// The device's interface name, or an empty string when it cannot be read
        /// </summary>
        private static string GetDeviceName(IntPtr hDevice)
        {
            uint charCount = 0;
            Win32.GetRawInputDeviceInfo(hDevice, RawInputDeviceInfo.RIDI_DEVICENAME, IntPtr.Zero, ref charCount);
            if (charCount == 0)
            {
                return string.Empty;
            }

            var buffer = Marshal.AllocHGlobal((int)charCount * sizeof(char));
            try
            {
                if (Win32.GetRawInputDeviceInfo(hDevice, RawInputDeviceInfo.RIDI_DEVICENAME, buffer, ref charCount) == Win32.Failed)
                {
                    return string.Empty;
                }

                return Marshal.PtrToStringUni(buffer);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }
    }
}
