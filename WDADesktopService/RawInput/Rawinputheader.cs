/*
 * Header at the start of every raw input record (RAWINPUTHEADER): the device type, the size of the
 * whole record, the device handle and the WM_INPUT wParam.
 */
using System;
using System.Runtime.InteropServices;

namespace WDADesktopService.RawInput
{
    [StructLayout(LayoutKind.Sequential)]
    public struct Rawinputheader
    {
        public uint dwType;
        public uint dwSize;
        public IntPtr hDevice;
        public IntPtr wParam;
    }
}
