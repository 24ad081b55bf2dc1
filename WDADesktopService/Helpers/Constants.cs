/*
 * Holds shared sizes and time spans as compile-time constants, so the values are copied into every
 * caller at build time. Each name's suffix gives its unit, either seconds, milliseconds or
 * minutes.
 */
namespace WDADesktopService.Helpers
{
    public class Constants
    {
        public const double NotificationUIWidth = 360;
        public const double NotificationUIHeight = 152;
        public const double NotificationMargin = 8;
        public const int QuickConnectConfirmationTimes = 1;
        public const int AfterDismissNotificationBlockMinutesForTest = 10;
        public const int NotificationVisibleGeneralIntervalSeconds = 5;
        public const int NotificationVisibleForReadyToConnectSeconds = 30;
        public const int NotificationVisibleForDismissConfirmSeconds = 10;
        public const int NotificationVisibleForConnectingSeconds = 60;
        public const int NotificationVisibleForPendingRebootSeconds = 30;
        public const int FirmwareUploadingTimeoutSeconds = 300;
        public const int FirmwareUpdateStateQuerySeconds = 5;
        public const int FwAutoUpdateSleepingSeconds = 60;
        public const int ShortcutStateCheckMilliseconds = 500;
        public const int ShortcutCoolDownSeconds = 10;
        public const int ShortcutExecutionTimeoutSeconds = 25;
        public const int BlockNotificationTimerIntervalSeconds = 120;
        /// <summary>
        /// WDATaskEngine cancels a firmware upgrade only when the interrupted-update timestamp is
        /// younger than this. For example, a stamp 1 s old cancels and one 3 s old does not.
        /// </summary>
        public const int FwManulUpdateInterruptedTimeoutSeconds = 2;
        /// <summary>
        /// Interval of the timer that ends the connection polling after a failed projection. With
        /// the 1000 ms step below, that allows about ten checks.
        /// </summary>
        public const int ProjectFailConfirmTimeoutSeconds = 10;
        /// <summary>
        /// Delay between the connection checks in that polling loop.
        /// </summary>
        public const int ProjectFailCheckIntervalMilliseconds = 1000;
    }
}
