/*
 * HID usage ids, read together with a HidUsagePage value to name a device class.
 */
namespace WDADesktopService.RawInput
{
    public enum HidUsage : ushort
    {
        Undefined = 0x00,
        Pointer = 0x01,
        Mouse = 0x02,
        Joystick = 0x04,
        Gamepad = 0x05,
        Keyboard = 0x06,
        Keypad = 0x07,
        SystemControl = 0x80,
        Tablet = 0x80,
        Consumer = 0x0C,
    }
}
