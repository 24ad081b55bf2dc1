/*
 * Status strings for a firmware update task and the package-relative path of the toast
 * notification icon.
 */
namespace Microsoft.WirelessDisplay.SharedLibrary.Common
{
    public class FirmwareUpdateTaskInformation
    {
        public const string TaskCompleted = "Completed";

        public const string TaskFailed = "Failed";

        public const string TaskWorking = "Working";

        public const string ToastAppIcon = "Assets/WDA_APP_LOGO_TOAST.png";
    }
}
