/*
 * Recipient-handle kinds and the class-wide option for device notification registration.
 */
namespace WDADesktopService.RawInput
{
    internal enum DeviceNotification
    {
        DEVICE_NOTIFY_WINDOW_HANDLE = 0x00000000,
        DEVICE_NOTIFY_SERVICE_HANDLE = 0x00000001,
        DEVICE_NOTIFY_ALL_INTERFACE_CLASSES = 0x00000004,
    }
}
