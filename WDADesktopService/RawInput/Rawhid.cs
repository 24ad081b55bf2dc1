/*
 * HID part of a raw input record (RAWHID): the size of one report, the number of reports and the
 * first byte of the report data, which continues past the end of this struct.
 */
using System.Runtime.InteropServices;

namespace WDADesktopService.RawInput
{
    [StructLayout(LayoutKind.Sequential)]
    internal struct Rawhid
    {
        public uint dwSizeHid;
        public uint dwCount;
        public byte bRawData;
    }
}
