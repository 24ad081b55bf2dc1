/*
 * One entry of the raw input device list, holding the device handle and a DeviceType value.
 */
using System;

namespace WDADesktopService.RawInput
{
    internal struct Rawinputdevicelist
    {
        public IntPtr hDevice;
        public uint dwType;
    }
}
