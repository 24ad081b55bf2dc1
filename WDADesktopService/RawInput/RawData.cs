/*
 * All three views share offset zero and so form a union. The header's device type says which view
 * holds valid data.
 */
using System.Runtime.InteropServices;

namespace WDADesktopService.RawInput
{
    [StructLayout(LayoutKind.Explicit)]
    public struct RawData
    {
        [FieldOffset(0)]
        internal Rawmouse mouse;
        [FieldOffset(0)]
        internal Rawkeyboard keyboard;
        [FieldOffset(0)]
        internal Rawhid hid;
    }
}
