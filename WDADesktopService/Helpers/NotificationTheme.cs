/*
 * Lists the visual themes a notification can take: light, dark or high contrast.
 */
namespace WDADesktopService.Helpers
{
    public enum NotificationTheme
    {
        Light,
        Dark,
        HighContrast
    }
}
