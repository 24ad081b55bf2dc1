/*
 * HID usage page ids, where a page and a usage together identify a device class.
 */
namespace WDADesktopService.RawInput
{
    public enum HidUsagePage : ushort
    {
        UNDEFINED = 0x00,
        GENERIC = 0x01,
        SIMULATION = 0x02,
        VR = 0x03,
        SPORT = 0x04,
        GAME = 0x05,
        KEYBOARD = 0x07,
    }
}
