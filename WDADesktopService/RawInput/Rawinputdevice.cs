/*
 * One raw input registration (RAWINPUTDEVICE): which usage page and usage to receive, how, and
 * which window the input goes to.
 */
using System;
using System.Runtime.InteropServices;

namespace WDADesktopService.RawInput
{
    [StructLayout(LayoutKind.Sequential)]
    internal struct Rawinputdevice
    {
        public HidUsagePage usUsagePage;
        public HidUsage usUsage;
        public RawInputDeviceFlags dwFlags;
        public IntPtr hwndTarget;
    }
}
