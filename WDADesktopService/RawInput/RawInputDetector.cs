/*
 * Subclasses an existing window handle so it receives raw keyboard input and device-change
 * messages, and passes both to one shared RawKeyboard. The constructor hooks the window, creates
 * the keyboard driver, enumerates devices once and registers for HID interface notifications.
 * WndProc then sends WM_INPUT to raw input processing and WM_DEVICECHANGE to re-enumeration.
 * Key-press subscriptions, the key filter and the keyboard count all go through that driver, so an
 * instance must be constructed before any of them is used.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Collections.Generic;

namespace WDADesktopService.RawInput
{
    public class RawInputDetector : NativeWindow
    {
        #region Fields

        // Window messages handled by this window
        private const int WM_INPUT = 0x00FF;
        private const int WM_DEVICECHANGE = 0x0219;

        // Event manager
        private static RawKeyboard keyboardDriver;

        // Handle assosiated with registration for device notifications
        private readonly IntPtr devNotifyHandle;

        // Globally Unique Identifier (GUID) for HID
        private static readonly Guid DeviceInterfaceHid = new Guid("4D1E55B2-F16F-11CF-88CB-001111000030");

        #endregion

        /// <summary>
        /// Handlers are attached to the current driver, not stored here, so a driver created later
        /// by another instance does not get them.
        /// </summary>
        public event RawKeyboard.KeyPressedEventHandler KeyPressedEvent
        {
            add { RawInputDetector.keyboardDriver.KeyPressedEvent += value; }
            remove { RawInputDetector.keyboardDriver.KeyPressedEvent -= value; }
        }

        /// <summary>
        /// Number of connected keyboards
        /// </summary>
        public int NumberOfKeyboards
        {
            get
            {
                return RawInputDetector.keyboardDriver.NumberOfKeyboards;
            }
        }

        /// <summary>
        /// Register filter for system-wide key event
        /// </summary>
        /// <param name="keys">A list of needed keys</param>
        /// <remarks>If not keys are provided, all system-wide key events will be caught</remarks>
        public void SetFilterForKeyPressedEvent(params Keys[] keys)
        {
            // An empty key list clears the filter; otherwise the keys are copied into a new list
            // that replaces it.
            if (keys.Length != 0)
            {
                RawInputDetector.keyboardDriver.KeysForEvent = new List<Keys>(keys);
            }
            else
            {
                RawInputDetector.keyboardDriver.KeysForEvent = null;
            }
        }

        public RawInputDetector(IntPtr parentHandle, bool captureOnlyInForeground)
        {
            // Register window handle provided
            this.AssignHandle(parentHandle);

            keyboardDriver = new RawKeyboard(parentHandle, captureOnlyInForeground);

            // Enumerate devices
            keyboardDriver.EnumerateDevices();

            devNotifyHandle = RegisterForDeviceNotifications(parentHandle);
        }

        /// <summary>
        /// Fills a BroadcastDeviceInterface with its own size, the device-interface type and the
        /// HID class GUID, copies it to unmanaged memory and registers the window for those
        /// notifications; any exception leaves the result as IntPtr.Zero.
        /// </summary>
        private static IntPtr RegisterForDeviceNotifications(IntPtr parent)
        {
            var result = IntPtr.Zero;
            var devBroadcastDeviceInterface = new BroadcastDeviceInterface();
            var size = Marshal.SizeOf<BroadcastDeviceInterface>(devBroadcastDeviceInterface);
            devBroadcastDeviceInterface.DbccSize = size;
            devBroadcastDeviceInterface.BroadcastDeviceType = BroadcastDeviceType.DBT_DEVTYP_DEVICEINTERFACE;
            devBroadcastDeviceInterface.DbccClassguid = DeviceInterfaceHid;

            // Need to get a marshalled pointer to the new structure.
            var devBroadcastDeviceInterfacePtr = IntPtr.Zero;
            try
            {
                devBroadcastDeviceInterfacePtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(BroadcastDeviceInterface)));
                Marshal.StructureToPtr(devBroadcastDeviceInterface, devBroadcastDeviceInterfacePtr, false);
                result = Win32.RegisterDeviceNotification(parent, devBroadcastDeviceInterfacePtr, DeviceNotification.DEVICE_NOTIFY_WINDOW_HANDLE);
            }
            catch
            {
                // Registration failures are ignored
            }
            finally
            {
                // The unmanaged copy is freed whether registration succeeded or not.
                Marshal.FreeHGlobal(devBroadcastDeviceInterfacePtr);
            }

            return result;
        }

        /// <summary>
        /// Raw input arrives with its input handle in LParam; a device change may add or remove
        /// keyboards, so the device list is rebuilt.
        /// </summary>
        protected override void WndProc(ref Message message)
        {
            switch (message.Msg)
            {
                case WM_INPUT:
                    keyboardDriver.ProcessRawInput(message.LParam);
                    break;

                case WM_DEVICECHANGE:
                    keyboardDriver.EnumerateDevices();
                    break;
            }

            // Every message, handled or not, is passed on so the parent window keeps its normal
            // processing.
            base.WndProc(ref message);
        }

        /// <summary>
        /// Runs on the finalizer thread and releases the notification registration made in the
        /// constructor.
        /// </summary>
        ~RawInputDetector()
        {
            Win32.UnregisterDeviceNotification(devNotifyHandle);
        }
    }
}
