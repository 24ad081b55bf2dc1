/*
 * Raw input device kinds, given as ints: mouse, keyboard or other HID.
 */
namespace WDADesktopService.RawInput
{
    public static class DeviceType
    {
        public const int RimTypemouse = 0;
        public const int RimTypekeyboard = 1;
        public const int RimTypeHid = 2;
    }
}
