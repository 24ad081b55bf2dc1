/*
 * Keyboard part of a raw input record (RAWKEYBOARD): scan code, flags (bit 0 set on key-up),
 * virtual key, the matching window message and extra information.
 */
using System.Runtime.InteropServices;

namespace WDADesktopService.RawInput
{
    [StructLayout(LayoutKind.Sequential)]
    internal struct Rawkeyboard
    {
        public ushort MakeCode;
        public ushort Flags;
        public ushort Reserved;
        public ushort VKey;
        public uint Message;
        public uint ExtraInformation;
    }
}
