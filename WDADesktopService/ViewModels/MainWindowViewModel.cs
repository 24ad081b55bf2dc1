/*
 * Bindable state for the notification window: title, content and the visibility of each control,
 * each raising change notifications through SetProperty. Showing the window restarts a timer
 * supplied by the caller, so that it fires after NotificationVisibleSeconds; hiding the window
 * stops it. What happens on the tick is handled by the timer's owner.
 */
using System;
using WDADesktopService.Helpers;
using Microsoft.WirelessDisplay.SharedLibrary.Logging;
using Microsoft.WirelessDisplay.SharedLibrary.ViewModels;
using System.Windows.Threading;

namespace WDADesktopService.ViewModels
{
    public class MainWindowViewModel : ViewModelBase
    {
        private string title;
        private string content;
        private bool isMainWindowVisible;
        private bool isTitleVisible = true;
        private bool isContentVisible = true;
        private bool isProgressBarVisible;
        private bool isConnectButtonVisible;
        private bool isDismissButtonVisible;
        private bool isOkButtonVisible;
        private bool isContentEmphasizeVisible;
        private bool isRebootButtonVisible;
        private bool isDismissRebootButtonVisible;
        /// <summary>
        /// Owned by the caller and passed by ref, but only stored here. A later reassignment of the
        /// caller's variable is not seen.
        /// </summary>
        private DispatcherTimer hideNotificationTimer;
        private int notificationVisibleSeconds = 5;

        public MainWindowViewModel(ref DispatcherTimer timer)
        {
            this.hideNotificationTimer = timer;
            AppTitle = LanguageHelper.GetLanguage("IDS_ShortApplicationName");
        }

        /// <summary>
        /// The timer is changed before SetProperty, whether or not the value changes, so setting
        /// true again restarts the countdown. For example, with NotificationVisibleSeconds at 10,
        /// showing the window makes the timer fire 10 seconds later.
        /// </summary>
        public bool IsMainWindowVisible
        {
            get
            {
                return this.isMainWindowVisible;
            }

            set
            {
                if (value == true)
                {
                    this.hideNotificationTimer.Stop();
                    this.hideNotificationTimer.Interval = TimeSpan.FromSeconds(this.notificationVisibleSeconds);
                    this.hideNotificationTimer.Start();
                }
                else
                {
                    this.hideNotificationTimer.Stop();
                }

                this.SetProperty(ref this.isMainWindowVisible, value, nameof(this.IsMainWindowVisible));
            }
        }
        /// <summary>
        /// The new value applies the next time the window is shown, not to a countdown already
        /// running.
        /// </summary>
        public int NotificationVisibleSeconds
        {
            get
            {
                return this.notificationVisibleSeconds;
            }

            set
            {
                this.SetProperty(ref this.notificationVisibleSeconds, value, nameof(this.NotificationVisibleSeconds));
            }
        }

        /// <summary>
        /// A plain property with no change notification.
        /// </summary>
        public DateTimeOffset NotificationDismissTime { get; set; }

        /// <summary>
        /// Read once from language resources in the constructor.
        /// </summary>
        public string AppTitle { get; }

        public string Title
        {
            get
            {
                return this.title;
            }
            set
            {
                ModernLogging.Info($"Set main window title to {value}.");
                this.SetProperty(ref this.title, value, nameof(this.Title));
            }
        }

        public string Content
        {
            get { return this.content; }
            set { this.SetProperty(ref this.content, value, nameof(this.Content)); }
        }

        /// <summary>
        /// Title and content start visible; every other control starts hidden.
        /// </summary>
        public bool IsTitleVisible { get { return this.isTitleVisible; } set { this.SetProperty(ref this.isTitleVisible, value, nameof(this.IsTitleVisible)); } }
        public bool IsContentVisible { get { return this.isContentVisible; } set { this.SetProperty(ref this.isContentVisible, value, nameof(this.IsContentVisible)); } }
        public bool IsContentEmphasizeVisible { get { return this.isContentEmphasizeVisible; } set { this.SetProperty(ref this.isContentEmphasizeVisible, value, nameof(this.IsContentEmphasizeVisible)); } }
        public bool IsProgressBarVisible { get { return this.isProgressBarVisible; } set { this.SetProperty(ref this.isProgressBarVisible, value, nameof(this.IsProgressBarVisible)); } }
        public bool IsConnectButtonVisible { get { return this.isConnectButtonVisible; } set { this.SetProperty(ref this.isConnectButtonVisible, value, nameof(this.IsConnectButtonVisible)); } }
        public bool IsDismissButtonVisible { get { return this.isDismissButtonVisible; } set { this.SetProperty(ref this.isDismissButtonVisible, value, nameof(this.IsDismissButtonVisible)); } }
        public bool IsOkButtonVisible { get { return this.isOkButtonVisible; } set { this.SetProperty(ref this.isOkButtonVisible, value, nameof(this.IsOkButtonVisible)); } }
        public bool IsRebootButtonVisible { get { return this.isRebootButtonVisible; } set { this.SetProperty(ref this.isRebootButtonVisible, value, nameof(this.IsRebootButtonVisible)); } }
        public bool IsDismissRebootButtonVisible { get { return this.isDismissRebootButtonVisible; } set { this.SetProperty(ref this.isDismissRebootButtonVisible, value, nameof(this.IsDismissRebootButtonVisible)); } }
    }
}
