/*
 * Shows a small notification popup at the bottom-right of the work area and runs its show, hide
 * and button logic. The view model's IsMainWindowVisible property drives the popup, and
 * isWindowOpen makes sure only real open and close transitions start an animation. Each animation
 * is a storyboard followed by a reused DispatcherTimer that steps Left, Top, Opacity or MainGrid's
 * left margin a little on every tick. The buttons record popup telemetry, then move
 * QuickConnectStateManager to a new state or close the popup. notificationHideTimer is shared with
 * the view model and closes the popup when it elapses, but it is paused while the pointer is over
 * the window.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Media;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Microsoft.ApplicationInsights;
using Microsoft.WirelessDisplay.Helpers.Telemetry;
using Microsoft.WirelessDisplay.SharedLibrary.Common;
using Microsoft.WirelessDisplay.SharedLibrary.Helper;
using Microsoft.WirelessDisplay.SharedLibrary.Helpers;
using Microsoft.WirelessDisplay.SharedLibrary.Logging;
using Microsoft.WirelessDisplay.SharedLibrary.Models.Base;
using Microsoft.WirelessDisplay.SharedLibrary.Telemetry;
using WDADesktopService.Helpers;
using WDADesktopService.ViewModels;
using WDADesktopService.WdaServiceStates;
using Windows.ApplicationModel.AppService;
using Windows.System;

namespace WDADesktopService {
    public partial class MainWindow : Window {
        /// <summary>
        /// View model bound as DataContext; its IsMainWindowVisible change starts the show or close
        /// animation, and the button handlers set its visibility and text flags.
        /// </summary>
        private MainWindowViewModel context;
        /// <summary>
        /// Left margin of MainGrid during slide animations: Width means the grid is pushed fully
        /// out of view to the right, 0 means fully shown.
        /// </summary>
        private double currentLeftWindowMove;
        /// <summary>
        /// Auto-hide timer, created here so it exists before the view model receives it by
        /// reference in Initialize.
        /// </summary>
        private DispatcherTimer notificationHideTimer = new DispatcherTimer();
        private DispatcherTimer timerUserClose;
        private DispatcherTimer timerShow;
        private DispatcherTimer timerAutoClose;
        /// <summary>
        /// Tracks whether a show has been played without a matching close, so setting
        /// IsMainWindowVisible again while already open or closed does not replay an animation.
        /// </summary>
        private bool isWindowOpen;
        /// <summary>
        /// Tick counter for the user-close animation; reset to 0 before each run.
        /// </summary>
        private int moveIndexUserClose;

        public MainWindow() {
            Initialize();
        }

        /// <summary>
        /// Async void, so the constructor returns as soon as the first await is reached. The timer
        /// is configured before the view model takes it, the size and position are set before
        /// InitializeComponent, and the configuration is awaited before the heartbeat, state
        /// manager and task engine start.
        /// </summary>
        private async void Initialize() {
            WDATelemetryClient.Initialize(data => {
                TelemetryClient telemetryClient = data as TelemetryClient;
                if (telemetryClient != null) {
                    telemetryClient.Context.Cloud.RoleInstance = "N/A";
                }
            });
            TelemetryDataManager.SetRecordData("AppVersion", OperationSystemHelper.ApplicationVersion);
            LocalSettingManager.SubscribeSettingChanges(new List<string>() { "IsTelemetryPopup" }, OnLocalSettingsChanged);
            notificationHideTimer.Interval = TimeSpan.FromSeconds(Helpers.Constants.NotificationVisibleGeneralIntervalSeconds);
            notificationHideTimer.Tick += HideNotificationTimer_Tick;
            // Passed by ref, so the view model receives this field itself rather than a copy of
            // the reference.
            context = new MainWindowViewModel(ref notificationHideTimer);
            context.PropertyChanged += Context_PropertyChanged;
            this.DataContext = context;
            this.Width = Helpers.Constants.NotificationUIWidth;
            // Anchors to the right edge of the work area; for example, a 1920-wide work area and a
            // 360-wide window give Left = 1560.
            Left = SystemParameters.WorkArea.Width - this.Width;
            this.Height = Helpers.Constants.NotificationUIHeight;
            Top = SystemParameters.WorkArea.Height - this.Height - Helpers.Constants.NotificationMargin;
            InitializeComponent();
            // Pushes the grid one full width to the right so the content stays hidden until
            // PlayWindowShow slides it in.
            MainGrid.Margin = new Thickness(this.Width, 0, 0, 0);
            await ConfigurationInfoBase.Initialize();
            DeviceHeartbeatManager.UDPConnectionCreateEvent += DeviceHeartbeatManager_UDPConnectionCreateEvent;
            DeviceHeartbeatManager.DesktopBridgeBeginWatch(true, 5, 5);
            QuickConnectStateManager.Initialize(context);
            WDATaskEngine.Initialize(this);
            WDATaskEngine.GetInstance().Run();
        }

        /// <summary>
        /// Only a visible→hidden or hidden→visible change combined with isWindowOpen starts an
        /// animation. The close timers clear isWindowOpen before setting IsMainWindowVisible to
        /// false, so their own change does not start another close.
        /// </summary>
        private void Context_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            if (e.PropertyName.Equals("IsMainWindowVisible")) {
                if (context.IsMainWindowVisible && !isWindowOpen) {
                    isWindowOpen = true;
                    PlayWindowShow();
                    return;
                }
                if (!context.IsMainWindowVisible && isWindowOpen) {
                    isWindowOpen = false;
                    PlayAutoClose();
                }
            }
        }

        private void OnLocalSettingsChanged(List<string> changedKeys) {
            if (changedKeys.Contains("IsTelemetryPopup")) {
                // A null setting counts as false, which turns telemetry off.
                bool isEnabled = LocalSettingManager.IsTelemetryPopup.GetValueOrDefault();
                TelemetryHelper.Instance.SetTelemetryEnable(isEnabled);
                ModernLogging.Info(string.Format("Customer {0} telemetry.", isEnabled ? "enable" : "disable"));
            }
        }

        /// <summary>
        /// Each new app service connection gets the heartbeat manager's close handler when the
        /// service closes.
        /// </summary>
        private void DeviceHeartbeatManager_UDPConnectionCreateEvent(AppServiceConnection conn) {
            conn.ServiceClosed += DeviceHeartbeatManager.CloseUDPAppServiceConnection;
        }

        /// <summary>
        /// Popup telemetry is sent only if the popup was still in its ready state, before the state
        /// changes to Connecting. The device name is read once and used for every state change, and
        /// any result other than Success leads to ConnectFailAsNoDeviceState.
        /// </summary>
        private async void ConnectButton_Click(object sender, RoutedEventArgs e) {
            QuickConnectDevice device = QuickConnectDevice.GetInstance();
            QuickConnectStateManager stateMgr = QuickConnectStateManager.GetInstance();
            if (stateMgr.GetState() is ReadyForNotificationAndShortcutState) {
                TelemetryDataManager.SetRecordData("PopUpAction", TelemetryInfo.QCNotificationPopUpAction.Connect);
                TelemetryDataManager.RecordTime("ActTimeSincePopUpInMiliSeconds", true);
                TelemetryDataManager.SetRecordData("ActiveAdapterID", LocalSettingManager.QuickConnectDeviceTelemetryName);
                TelemetryInfo.SendQCNotificationPopUp();
            }
            string name = device.DeviceName;
            stateMgr.SetState(new ConnectingState(), name);
            stateMgr.UpdateUI();
            // The RecordTime calls with false here and true after the await are under the same
            // key, so they bracket the StartProjecting call.
            TelemetryDataManager.RecordTime("ProjectCompleteInMiliSeconds", false);
            ProjectingResult result = await device.StartProjecting();
            if (result == ProjectingResult.Success) {
                TelemetryDataManager.SetRecordData("NotificationProjectResult", 0);
                stateMgr.SetState(new ConnectedState(), name);
                stateMgr.UpdateUI();
            } else {
                TelemetryDataManager.SetRecordData("NotificationProjectResult", 1);
                stateMgr.SetState(new ConnectFailAsNoDeviceState(), name);
                stateMgr.UpdateUI();
            }
            TelemetryDataManager.RecordTime("ProjectCompleteInMiliSeconds", true);
            TelemetryDataManager.SetRecordData("ActiveAdapterID", LocalSettingManager.QuickConnectDeviceTelemetryName);
            TelemetryInfo.SendQCNotificationProject();
        }

        /// <summary>
        /// The first dismiss (stored count 0) raises the count to 1 and swaps the popup to a
        /// confirmation message with an OK button. Any later dismiss (count 1 or more) closes with
        /// the user-close animation right away.
        /// </summary>
        private void QuickConnectDismissButton_Click(object sender, RoutedEventArgs e) {
            if (QuickConnectStateManager.GetInstance().GetState() is ReadyForNotificationAndShortcutState) {
                TelemetryDataManager.SetRecordData("PopUpAction", TelemetryInfo.QCNotificationPopUpAction.Dismiss);
                TelemetryDataManager.RecordTime("ActTimeSincePopUpInMiliSeconds", true);
                TelemetryDataManager.SetRecordData("ActiveAdapterID", LocalSettingManager.QuickConnectDeviceTelemetryName);
                TelemetryInfo.SendQCNotificationPopUp();
            }
            context.NotificationDismissTime = DateTimeOffset.Now;
            int dismissCount = LocalSettingManager.DismissNotificationCount;
            if (dismissCount >= 1) {
                CloseMainWindow(false);
                return;
            }
            LocalSettingManager.DismissNotificationCount = dismissCount + 1;
            context.IsConnectButtonVisible = false;
            context.IsDismissButtonVisible = false;
            context.IsProgressBarVisible = false;
            context.Content = LanguageHelper.GetLanguage("IDS_ConnectLater");
            context.IsOkButtonVisible = true;
            context.NotificationVisibleSeconds = Helpers.Constants.NotificationVisibleForDismissConfirmSeconds;
            // The window is already open, so isWindowOpen prevents this from replaying the show
            // animation; only the content changes.
            context.IsMainWindowVisible = true;
            context.IsTitleVisible = false;
            context.IsContentVisible = false;
            context.IsContentEmphasizeVisible = true;
            // If the pointer is already over the window, MouseEnter will not fire again, so the
            // timer is stopped here; Window_MouseLeave starts it again.
            if (this.IsMouseOver) {
                notificationHideTimer.Stop();
            }
        }

        /// <summary>
        /// Does nothing if the popup is already hidden. Otherwise it records a "Miss" for the ready
        /// or pending-reboot popup, then slides the popup out.
        /// </summary>
        private void HideNotificationTimer_Tick(object sender, EventArgs e) {
            if (context.IsMainWindowVisible) {
                IQuickConnectState state = QuickConnectStateManager.GetInstance().GetState();
                if (state is ReadyForNotificationAndShortcutState) {
                    TelemetryDataManager.SetRecordData("PopUpAction", TelemetryInfo.QCNotificationPopUpAction.Miss);
                    TelemetryDataManager.RecordTime("ActTimeSincePopUpInMiliSeconds", true);
                    TelemetryDataManager.SetRecordData("ActiveAdapterID", LocalSettingManager.QuickConnectDeviceTelemetryName);
                    TelemetryInfo.SendQCNotificationPopUp();
                } else if (state is PendingRebootState) {
                    TelemetryDataManager.SetRecordData("PopUpAction", TelemetryInfo.FwRestartNotificationPopUpAction.Miss);
                    TelemetryDataManager.RecordTime("ActTimeSincePopUpInMiliSeconds", true);
                    TelemetryDataManager.SetRecordData("ActiveAdapterID", ConfigurationInfoBase.CurrentDeviceConfig.TelemetryName);
                    TelemetryInfo.SendFwRestartNotificationPopUp();
                }
                CloseMainWindow(true);
            }
        }

        /// <summary>
        /// Hovering pauses auto-hide; leaving starts the timer again, so the popup stays open while
        /// the user is reading it.
        /// </summary>
        private void Window_MouseEnter(object sender, MouseEventArgs e) {
            notificationHideTimer.Stop();
        }

        private void Window_MouseLeave(object sender, MouseEventArgs e) {
            notificationHideTimer.Start();
        }

        private void RebootButton_Click(object sender, RoutedEventArgs e) {
            TelemetryDataManager.SetRecordData("PopUpAction", TelemetryInfo.FwRestartNotificationPopUpAction.RestartNow);
            TelemetryDataManager.RecordTime("ActTimeSincePopUpInMiliSeconds", true);
            TelemetryDataManager.SetRecordData("ActiveAdapterID", ConfigurationInfoBase.CurrentDeviceConfig.TelemetryName);
            TelemetryInfo.SendFwRestartNotificationPopUp();
            // Gets a provider for the current device's type and asks it to reboot, then closes
            // with the user-close animation.
            DeviceProviderBase.CreateDeviceProviderByDeviceType(QuickConnectDevice.GetInstance().DeviceType).Reboot();
            CloseMainWindow(false);
        }

        private void MainWindow_SizeChanged(object sender, SizeChangedEventArgs e) {
            // Keeps the bottom edge at NotificationMargin above the work area's bottom when the
            // content changes the window's height.
            Top = SystemParameters.WorkArea.Height - this.ActualHeight - Helpers.Constants.NotificationMargin;
        }

        private void Window_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            // Clicks only do something after a failed connect: they open the Windows device
            // discovery settings page and slide the popup out; any exception thrown is logged.
            if (QuickConnectStateManager.GetInstance().GetState() is ConnectFailAsNoDeviceState) {
                try {
                    Launcher.LaunchUriAsync(new Uri("ms-settings-connectabledevices:devicediscovery"));
                    CloseMainWindow(true);
                } catch (Exception ex) {
                    ModernLogging.Error("Window_MouseLeftButtonUp, LaunchUriAsync:", ex);
                }
            }
        }

        private void OkButton_Click(object sender, RoutedEventArgs e) {
            CloseMainWindow(false);
        }

        private void FwUpdateDismissButton_Click(object sender, RoutedEventArgs e) {
            TelemetryDataManager.SetRecordData("PopUpAction", TelemetryInfo.FwRestartNotificationPopUpAction.Dismiss);
            TelemetryDataManager.RecordTime("ActTimeSincePopUpInMiliSeconds", true);
            TelemetryDataManager.SetRecordData("ActiveAdapterID", ConfigurationInfoBase.CurrentDeviceConfig.TelemetryName);
            TelemetryInfo.SendFwRestartNotificationPopUp();
            CloseMainWindow(false);
        }

        private void CloseMainWindow(bool isAutoClose) {
            // Stopping the hide timer first keeps its Tick from starting a second close while this
            // one runs.
            notificationHideTimer.Stop();
            if (isAutoClose) {
                PlayAutoClose();
                return;
            }
            PlayUserClose();
        }

        /// <summary>
        /// The storyboard runs for 200 ms before the timer takes over and moves the window up while
        /// fading it. The timer and its handler are created once and reused on later closes.
        /// </summary>
        private async void PlayUserClose() {
            await this.Dispatcher.BeginInvoke(new Action(async () => {
                moveIndexUserClose = 0;
                Storyboard storyboard = this.Resources["StoryboardUserClose"] as Storyboard;
                if (storyboard != null) {
                    storyboard.Begin(this);
                }
                await Task.Delay(200);
                if (timerUserClose == null) {
                    timerUserClose = new DispatcherTimer();
                    timerUserClose.Interval = TimeSpan.FromMilliseconds(1);
                    timerUserClose.Tick += DispatcherTimerUserClose_Tick;
                }
                timerUserClose.Start();
            }), DispatcherPriority.Normal);
        }

        /// <summary>
        /// Resets the grid offset to 0 (fully shown) so DispatcherTimerAutoClose_Tick slides it out
        /// from there. The timer is created once and reused.
        /// </summary>
        private void PlayAutoClose() {
            this.Dispatcher.BeginInvoke(new Action(() => {
                if (timerAutoClose == null) {
                    timerAutoClose = new DispatcherTimer();
                    timerAutoClose.Interval = TimeSpan.FromMilliseconds(1);
                    timerAutoClose.Tick += DispatcherTimerAutoClose_Tick;
                }
                currentLeftWindowMove = 0;
                timerAutoClose.Start();
            }), DispatcherPriority.Normal);
        }

        /// <summary>
        /// The grid is reset off-screen and the window is made visible at opacity 0. If the
        /// StoryboardWindowPopup resource exists, it plays the storyboard and the embedded
        /// notification sound, and after 500 ms it resets the position, shows the window and starts
        /// the slide-in timer.
        /// </summary>
        private void PlayWindowShow() {
            this.Dispatcher.BeginInvoke(new Action(async () => {
                MainGrid.Margin = new Thickness(this.Width, 0, 0, 0);
                this.Opacity = 0;
                this.Visibility = Visibility.Visible;
                Storyboard storyboard = this.Resources["StoryboardWindowPopup"] as Storyboard;
                if (storyboard != null) {
                    storyboard.Begin(this);
                    SoundPlayer soundPlayer = new SoundPlayer(Assembly.GetExecutingAssembly().GetManifestResourceStream("WDADesktopService.Sounds.WindowsNotifyEmail.wav"));
                    soundPlayer.Play();
                    await Task.Delay(500);
                    currentLeftWindowMove = this.Width;
                    Left = SystemParameters.WorkArea.Width - this.Width;
                    Top = SystemParameters.WorkArea.Height - this.Height - Helpers.Constants.NotificationMargin;
                    this.Opacity = 1;
                    if (timerShow == null) {
                        timerShow = new DispatcherTimer();
                        timerShow.Interval = TimeSpan.FromMilliseconds(1);
                        timerShow.Tick += DispatcherTimerShow_Tick;
                    }
                    timerShow.Start();
                }
            }), DispatcherPriority.Normal);
        }

        /// <summary>
        /// Phase one moves the window 2 px right per tick until it is back at the right edge,
        /// undoing the NotificationMargin shift from the show. Phase two adds Width/20 to the
        /// margin each tick until it passes Width; starting from 0 that takes about 21 ticks. Then
        /// the window is hidden and the state is reset.
        /// </summary>
        private void DispatcherTimerAutoClose_Tick(object sender, EventArgs e) {
            if (Left < SystemParameters.WorkArea.Width - this.Width) {
                Left += 2;
                return;
            }
            if (currentLeftWindowMove <= this.Width) {
                currentLeftWindowMove += this.Width / 20;
                MainGrid.Margin = new Thickness(currentLeftWindowMove, 0, 0, 0);
                return;
            }
            timerAutoClose.Stop();
            this.Opacity = 0;
            MainGrid.Margin = new Thickness(this.Width, 0, 0, 0);
            isWindowOpen = false;
            context.IsMainWindowVisible = false;
            this.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Phase one removes Width/20 from the margin while it is at least 8. For a width of 360
        /// that is 18 px per tick, 20 ticks from 360 to 0. Phase two moves the window 1.5 px left
        /// per tick until it is NotificationMargin in from the right edge, and may overshoot by up
        /// to 1.5 px.
        /// </summary>
        private void DispatcherTimerShow_Tick(object sender, EventArgs e) {
            if (currentLeftWindowMove >= 8) {
                currentLeftWindowMove -= this.Width / 20;
                MainGrid.Margin = new Thickness(currentLeftWindowMove, 0, 0, 0);
                return;
            }
            if (Left > SystemParameters.WorkArea.Width - this.Width - Helpers.Constants.NotificationMargin) {
                Left -= 1.5;
                return;
            }
            timerShow.Stop();
        }

        /// <summary>
        /// Ticks 0–9 each raise the window 10 px and fade it by 0.1, with a guard that keeps
        /// opacity from going below 0, so it moves 100 px up in all. Tick 10 stops the timer, hides
        /// the window and resets the margin and flags.
        /// </summary>
        private void DispatcherTimerUserClose_Tick(object sender, EventArgs e) {
            if (moveIndexUserClose < 10) {
                Top -= 10;
                if (this.Opacity - 0.1 >= 0) {
                    this.Opacity -= 0.1;
                }
            } else {
                timerUserClose.Stop();
                this.Opacity = 0;
                MainGrid.Margin = new Thickness(this.Width, 0, 0, 0);
                isWindowOpen = false;
                context.IsMainWindowVisible = false;
                this.Visibility = Visibility.Collapsed;
            }
            moveIndexUserClose++;
        }
    }
}
