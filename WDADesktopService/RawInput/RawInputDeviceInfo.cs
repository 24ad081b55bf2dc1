/*
 * Selects which device detail a raw input info query returns: name, info block or preparsed data.
 */
namespace WDADesktopService.RawInput
{
    internal enum RawInputDeviceInfo : uint
    {
        RIDI_DEVICENAME = 0x20000007,
        RIDI_DEVICEINFO = 0x2000000b,
        PREPARSEDDATA = 0x20000005
    }
}
