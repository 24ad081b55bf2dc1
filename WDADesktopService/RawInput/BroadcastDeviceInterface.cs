/*
 * Mirrors the Win32 device-interface broadcast header, where DbccName is the first character of a
 * longer name.
 */
using System;
using System.Runtime.InteropServices;

namespace WDADesktopService.RawInput
{
    struct BroadcastDeviceInterface
    {
        public int DbccSize;
        public BroadcastDeviceType BroadcastDeviceType;
        public int DbccReserved;
        public Guid DbccClassguid;
        public char DbccName;
    }
}
