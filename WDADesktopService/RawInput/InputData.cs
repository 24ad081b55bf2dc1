/*
 * One raw input record: the header, followed by the device-specific payload.
 */
namespace WDADesktopService.RawInput
{
    public struct InputData
    {
        public Rawinputheader header;
        public RawData data;
    }
}
