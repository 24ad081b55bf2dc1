namespace WDADesktopService {
    public partial class MainWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector {
        private WDADesktopService.ViewModels.MainWindowViewModel context;
        private double currentLeftWindowMove;
        private System.Windows.Threading.DispatcherTimer notificationHideTimer = new System.Windows.Threading.DispatcherTimer();
        private System.Windows.Threading.DispatcherTimer timerUserClose;
        private System.Windows.Threading.DispatcherTimer timerShow;
        private System.Windows.Threading.DispatcherTimer timerAutoClose;
        private bool isWindowsOpen;
        private int moveIndexUserClose;

        public MainWindow() {
            Initialize();
        }

        private async void Initialize() {
            Microsoft.WirelessDisplay.Helpers.Telemetry.WDATelemetryClient.Initialize(new System.Action<object>(data => {
                Microsoft.ApplicationInsights.TelemetryClient telemetryClient = data as Microsoft.ApplicationInsights.TelemetryClient;
                if (telemetryClient != null) {
                    telemetryClient.Context.Cloud.RoleInstance = "N/A";
                }
            }));
            Microsoft.WirelessDisplay.SharedLibrary.Telemetry.TelemetryDataManager.SetRecordData("AppVersion", Microsoft.WirelessDisplay.SharedLibrary.Helpers.OperationSystemHelper.ApplicationVersion);
            Microsoft.WirelessDisplay.SharedLibrary.Common.LocalSettingManager.SubscribeSettingChanges(new System.Collections.Generic.List<string>() { "IsTelemetryPopup" }, OnLocalSettingsChanged);
            notificationHideTimer.Interval = System.TimeSpan.FromSeconds(5);
            notificationHideTimer.Tick += HideNotificationTimer_Tick;
            context = new WDADesktopService.ViewModels.MainWindowViewModel(ref notificationHideTimer);
            context.PropertyChanged += Context_PropertyChanged;
            this.DataContext = context;
            this.Width = 360;
            Left = System.Windows.SystemParameters.WorkArea.Width - this.Width;
            this.Height = 152;
            Top = System.Windows.SystemParameters.WorkArea.Height - this.Height - 8;
            InitializeComponent();
            MainGrid.Margin = new System.Windows.Thickness(this.Width, 0, 0, 0);
            await Microsoft.WirelessDisplay.SharedLibrary.Models.Base.ConfigurationInfoBase.Initialize();
            Microsoft.WirelessDisplay.SharedLibrary.Helper.DeviceHeartbeatManager.UDPConnectionCreateEvent += DeviceHeartbeatManager_UDPConnectionCreateEvent;
            Microsoft.WirelessDisplay.SharedLibrary.Helper.DeviceHeartbeatManager.DesktopBridgeBeginWatch(true, 5, 5);
            WDADesktopService.WdaServiceStates.QuickConnectStateManager.Initialize(context);
            WDADesktopService.Helpers.WDATaskEngine.Initialize(this);
            WDADesktopService.Helpers.WDATaskEngine.GetInstance().Run();
        }

        private void Context_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            if (e.PropertyName.Equals("IsMainWindowVisible")) {
                if (context.IsMainWindowVisible && !isWindowsOpen) {
                    isWindowsOpen = true;
                    PlayWindowShow();
                    return;
                }
                if (!context.IsMainWindowVisible && isWindowsOpen) {
                    isWindowsOpen = false;
                    PlayAutoClose();
                }
            }
        }

        private void OnLocalSettingsChanged(System.Collections.Generic.List<string> changedKeys) {
            if (changedKeys.Contains("IsTelemetryPopup")) {
                bool isEnabled = Microsoft.WirelessDisplay.SharedLibrary.Common.LocalSettingManager.IsTelemetryPopup.GetValueOrDefault();
                Microsoft.WirelessDisplay.SharedLibrary.Telemetry.TelemetryHelper.Instance.SetTelemetryEnable(isEnabled);
                Microsoft.WirelessDisplay.SharedLibrary.Logging.ModernLogging.Info(new object[] { string.Format("Customer {0} telemetry.", isEnabled ? "enable" : "disable") });
            }
        }

        private void DeviceHeartbeatManager_UDPConnectionCreateEvent(Windows.ApplicationModel.AppService.AppServiceConnection conn) {
            conn.ServiceClosed += Microsoft.WirelessDisplay.SharedLibrary.Helper.DeviceHeartbeatManager.CloseUDPAppServiceConnection;
        }

        private async void ConnectButton_Click(object sender, System.Windows.RoutedEventArgs e) {
            WDADesktopService.Helpers.QuickConnectDevice device = WDADesktopService.Helpers.QuickConnectDevice.GetInstance();
            WDADesktopService.WdaServiceStates.QuickConnectStateManager stateMgr = WDADesktopService.WdaServiceStates.QuickConnectStateManager.GetInstance();
            if (stateMgr.GetState() is WDADesktopService.WdaServiceStates.ReadyForNotificationAndShortcutState) {
                Microsoft.WirelessDisplay.SharedLibrary.Telemetry.TelemetryDataManager.SetRecordData("PopUpAction", Microsoft.WirelessDisplay.SharedLibrary.Telemetry.TelemetryInfo.QCNotificationPopUpAction.Connect);
                Microsoft.WirelessDisplay.SharedLibrary.Telemetry.TelemetryDataManager.RecordTime("ActTimeSincePopUpInMiliSeconds", true);
                Microsoft.WirelessDisplay.SharedLibrary.Telemetry.TelemetryDataManager.SetRecordData("ActiveAdapterID", Microsoft.WirelessDisplay.SharedLibrary.Common.LocalSettingManager.QuickConnectDeviceTelemetryName);
                Microsoft.WirelessDisplay.SharedLibrary.Telemetry.TelemetryInfo.SendQCNotificationPopUp();
            }
            string name = device.DeviceName;
            stateMgr.SetState(new WDADesktopService.WdaServiceStates.ConnectingState(), name);
            stateMgr.UpdateUI();
            Microsoft.WirelessDisplay.SharedLibrary.Telemetry.TelemetryDataManager.RecordTime("ProjectCompleteInMiliSeconds", false);
            WDADesktopService.Helpers.ProjectingResult result = await device.StartProjecting();
            if (result == WDADesktopService.Helpers.ProjectingResult.Success) {
                Microsoft.WirelessDisplay.SharedLibrary.Telemetry.TelemetryDataManager.SetRecordData("NotificationProjectResult", 0);
                stateMgr.SetState(new WDADesktopService.WdaServiceStates.ConnectedState(), name);
                stateMgr.UpdateUI();
            } else {
                Microsoft.WirelessDisplay.SharedLibrary.Telemetry.TelemetryDataManager.SetRecordData("NotificationProjectResult", 1);
                stateMgr.SetState(new WDADesktopService.WdaServiceStates.ConnectFailAsNoDeviceState(), name);
                stateMgr.UpdateUI();
            }
            Microsoft.WirelessDisplay.SharedLibrary.Telemetry.TelemetryDataManager.RecordTime("ProjectCompleteInMiliSeconds", true);
            Microsoft.WirelessDisplay.SharedLibrary.Telemetry.TelemetryDataManager.SetRecordData("ActiveAdapterID", Microsoft.WirelessDisplay.SharedLibrary.Common.LocalSettingManager.QuickConnectDeviceTelemetryName);
            Microsoft.WirelessDisplay.SharedLibrary.Telemetry.TelemetryInfo.SendQCNotificationProject();
        }

        private void QuickConnectDismissButton_Click(object sender, System.Windows.RoutedEventArgs e) {
            if (WDADesktopService.WdaServiceStates.QuickConnectStateManager.GetInstance().GetState() is WDADesktopService.WdaServiceStates.ReadyForNotificationAndShortcutState) {
                Microsoft.WirelessDisplay.SharedLibrary.Telemetry.TelemetryDataManager.SetRecordData("PopUpAction", Microsoft.WirelessDisplay.SharedLibrary.Telemetry.TelemetryInfo.QCNotificationPopUpAction.Dismiss);
                Microsoft.WirelessDisplay.SharedLibrary.Telemetry.TelemetryDataManager.RecordTime("ActTimeSincePopUpInMiliSeconds", true);
                Microsoft.WirelessDisplay.SharedLibrary.Telemetry.TelemetryDataManager.SetRecordData("ActiveAdapterID", Microsoft.WirelessDisplay.SharedLibrary.Common.LocalSettingManager.QuickConnectDeviceTelemetryName);
                Microsoft.WirelessDisplay.SharedLibrary.Telemetry.TelemetryInfo.SendQCNotificationPopUp();
            }
            context.NotificationDismissTime = System.DateTimeOffset.Now;
            int dismissCount = Microsoft.WirelessDisplay.SharedLibrary.Common.LocalSettingManager.DismissNotificationCount;
            if (dismissCount >= 1) {
                CloseMainWindow(false);
                return;
            }
            Microsoft.WirelessDisplay.SharedLibrary.Common.LocalSettingManager.DismissNotificationCount = dismissCount + 1;
            context.IsConnectButtonVisible = false;
            context.IsDismissButtonVisible = false;
            context.IsProgressBarVisible = false;
            context.Content = WDADesktopService.Helpers.LanguageHelper.GetLanguage("IDS_ConnectLater");
            context.IsOkButtonVisible = true;
            context.NotificationVisibleSeconds = 10;
            context.IsMainWindowVisible = true;
            context.IsTitleVisible = false;
            context.IsContentVisible = false;
            context.IsContentEmphasizeVisible = true;
            if (this.IsMouseOver) {
                notificationHideTimer.Stop();
            }
        }

        private void HideNotificationTimer_Tick(object sender, System.EventArgs e) {
            if (context.IsMainWindowVisible) {
                WDADesktopService.WdaServiceStates.IQuickConnectState state = WDADesktopService.WdaServiceStates.QuickConnectStateManager.GetInstance().GetState();
                if (state is WDADesktopService.WdaServiceStates.ReadyForNotificationAndShortcutState) {
                    Microsoft.WirelessDisplay.SharedLibrary.Telemetry.TelemetryDataManager.SetRecordData("PopUpAction", Microsoft.WirelessDisplay.SharedLibrary.Telemetry.TelemetryInfo.QCNotificationPopUpAction.Miss);
                    Microsoft.WirelessDisplay.SharedLibrary.Telemetry.TelemetryDataManager.RecordTime("ActTimeSincePopUpInMiliSeconds", true);
                    Microsoft.WirelessDisplay.SharedLibrary.Telemetry.TelemetryDataManager.SetRecordData("ActiveAdapterID", Microsoft.WirelessDisplay.SharedLibrary.Common.LocalSettingManager.QuickConnectDeviceTelemetryName);
                    Microsoft.WirelessDisplay.SharedLibrary.Telemetry.TelemetryInfo.SendQCNotificationPopUp();
                } else if (state is WDADesktopService.WdaServiceStates.PendingRebootState) {
                    Microsoft.WirelessDisplay.SharedLibrary.Telemetry.TelemetryDataManager.SetRecordData("PopUpAction", Microsoft.WirelessDisplay.SharedLibrary.Telemetry.TelemetryInfo.FwRestartNotificationPopUpAction.Miss);
                    Microsoft.WirelessDisplay.SharedLibrary.Telemetry.TelemetryDataManager.RecordTime("ActTimeSincePopUpInMiliSeconds", true);
                    Microsoft.WirelessDisplay.SharedLibrary.Telemetry.TelemetryDataManager.SetRecordData("ActiveAdapterID", Microsoft.WirelessDisplay.SharedLibrary.Models.Base.ConfigurationInfoBase.CurrentDeviceConfig.TelemetryName);
                    Microsoft.WirelessDisplay.SharedLibrary.Telemetry.TelemetryInfo.SendFwRestartNotificationPopUp();
                }
                CloseMainWindow(true);
            }
        }

        private void Window_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e) {
            notificationHideTimer.Stop();
        }

        private void Window_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e) {
            notificationHideTimer.Start();
        }

        private void RebootButton_Click(object sender, System.Windows.RoutedEventArgs e) {
            Microsoft.WirelessDisplay.SharedLibrary.Telemetry.TelemetryDataManager.SetRecordData("PopUpAction", Microsoft.WirelessDisplay.SharedLibrary.Telemetry.TelemetryInfo.FwRestartNotificationPopUpAction.RestartNow);
            Microsoft.WirelessDisplay.SharedLibrary.Telemetry.TelemetryDataManager.RecordTime("ActTimeSincePopUpInMiliSeconds", true);
            Microsoft.WirelessDisplay.SharedLibrary.Telemetry.TelemetryDataManager.SetRecordData("ActiveAdapterID", Microsoft.WirelessDisplay.SharedLibrary.Models.Base.ConfigurationInfoBase.CurrentDeviceConfig.TelemetryName);
            Microsoft.WirelessDisplay.SharedLibrary.Telemetry.TelemetryInfo.SendFwRestartNotificationPopUp();
            Microsoft.WirelessDisplay.SharedLibrary.Models.Base.DeviceProviderBase.CreateDeviceProviderByDeviceType(WDADesktopService.Helpers.QuickConnectDevice.GetInstance().DeviceType).Reboot();
            CloseMainWindow(false);
        }

        private void MainWindow_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e) {
            Top = System.Windows.SystemParameters.WorkArea.Height - this.ActualHeight - 8;
        }

        private void Window_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            if (WDADesktopService.WdaServiceStates.QuickConnectStateManager.GetInstance().GetState() is WDADesktopService.WdaServiceStates.ConnectFailAsNoDeviceState) {
                try {
                    var launchOperation = Windows.System.Launcher.LaunchUriAsync(new System.Uri("ms-settings-connectabledevices:devicediscovery"));
                    CloseMainWindow(true);
                } catch (System.Exception ex) {
                    Microsoft.WirelessDisplay.SharedLibrary.Logging.ModernLogging.Error(new object[] { "Window_MouseLeftButtonUp, LaunchUriAsync:", ex });
                }
            }
        }

        private void OkButton_Click(object sender, System.Windows.RoutedEventArgs e) {
            CloseMainWindow(false);
        }

        private void FwUpdateDismissButton_Click(object sender, System.Windows.RoutedEventArgs e) {
            Microsoft.WirelessDisplay.SharedLibrary.Telemetry.TelemetryDataManager.SetRecordData("PopUpAction", Microsoft.WirelessDisplay.SharedLibrary.Telemetry.TelemetryInfo.FwRestartNotificationPopUpAction.Dismiss);
            Microsoft.WirelessDisplay.SharedLibrary.Telemetry.TelemetryDataManager.RecordTime("ActTimeSincePopUpInMiliSeconds", true);
            Microsoft.WirelessDisplay.SharedLibrary.Telemetry.TelemetryDataManager.SetRecordData("ActiveAdapterID", Microsoft.WirelessDisplay.SharedLibrary.Models.Base.ConfigurationInfoBase.CurrentDeviceConfig.TelemetryName);
            Microsoft.WirelessDisplay.SharedLibrary.Telemetry.TelemetryInfo.SendFwRestartNotificationPopUp();
            CloseMainWindow(false);
        }

        private void CloseMainWindow(bool isAutoClose) {
            notificationHideTimer.Stop();
            if (isAutoClose) {
                PlayAutoClose();
                return;
            }
            PlayUserClose();
        }

        private async void PlayUserClose() {
            await this.Dispatcher.BeginInvoke(new System.Action(async () => {
                moveIndexUserClose = 0;
                System.Windows.Media.Animation.Storyboard storyboard = this.Resources["StoryboardUserClose"] as System.Windows.Media.Animation.Storyboard;
                if (storyboard != null) {
                    storyboard.Begin(this);
                }
                await System.Threading.Tasks.Task.Delay(200);
                if (timerUserClose == null) {
                    timerUserClose = new System.Windows.Threading.DispatcherTimer();
                    timerUserClose.Interval = System.TimeSpan.FromMilliseconds(1);
                    timerUserClose.Tick += DispatcherTimerUserClose_Tick;
                }
                timerUserClose.Start();
            }), System.Windows.Threading.DispatcherPriority.Normal);
        }

        private void PlayAutoClose() {
            this.Dispatcher.BeginInvoke(new System.Action(() => {
                if (timerAutoClose == null) {
                    timerAutoClose = new System.Windows.Threading.DispatcherTimer();
                    timerAutoClose.Interval = System.TimeSpan.FromMilliseconds(1);
                    timerAutoClose.Tick += DispatcherTimerAutoClose_Tick;
                }
                currentLeftWindowMove = 0;
                timerAutoClose.Start();
            }), System.Windows.Threading.DispatcherPriority.Normal);
        }

        private void PlayWindowShow() {
            this.Dispatcher.BeginInvoke(new System.Action(async () => {
                MainGrid.Margin = new System.Windows.Thickness(this.Width, 0, 0, 0);
                this.Opacity = 0;
                this.Visibility = System.Windows.Visibility.Visible;
                System.Windows.Media.Animation.Storyboard storyboard = this.Resources["StoryboardWindowPopup"] as System.Windows.Media.Animation.Storyboard;
                if (storyboard != null) {
                    storyboard.Begin(this);
                    System.Media.SoundPlayer soundPlayer = new System.Media.SoundPlayer(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("WDADesktopService.Sounds.WindowsNotifyEmail.wav"));
                    soundPlayer.Play();
                    await System.Threading.Tasks.Task.Delay(500);
                    currentLeftWindowMove = this.Width;
                    Left = System.Windows.SystemParameters.WorkArea.Width - this.Width;
                    Top = System.Windows.SystemParameters.WorkArea.Height - this.Height - 8;
                    this.Opacity = 1;
                    if (timerShow == null) {
                        timerShow = new System.Windows.Threading.DispatcherTimer();
                        timerShow.Interval = System.TimeSpan.FromMilliseconds(1);
                        timerShow.Tick += DispatcherTimerShow_Tick;
                    }
                    timerShow.Start();
                }
            }), System.Windows.Threading.DispatcherPriority.Normal);
        }

        private void DispatcherTimerAutoClose_Tick(object sender, System.EventArgs e) {
            if (Left < System.Windows.SystemParameters.WorkArea.Width - this.Width) {
                Left += 2;
                return;
            }
            if (currentLeftWindowMove <= this.Width) {
                currentLeftWindowMove += this.Width / 20;
                MainGrid.Margin = new System.Windows.Thickness(currentLeftWindowMove, 0, 0, 0);
                return;
            }
            timerAutoClose.Stop();
            this.Opacity = 0;
            MainGrid.Margin = new System.Windows.Thickness(this.Width, 0, 0, 0);
            isWindowsOpen = false;
            context.IsMainWindowVisible = false;
            this.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void DispatcherTimerShow_Tick(object sender, System.EventArgs e) {
            if (currentLeftWindowMove >= 8) {
                currentLeftWindowMove -= this.Width / 20;
                MainGrid.Margin = new System.Windows.Thickness(currentLeftWindowMove, 0, 0, 0);
                return;
            }
            if (Left > System.Windows.SystemParameters.WorkArea.Width - this.Width - 8) {
                Left -= 1.5;
                return;
            }
            timerShow.Stop();
        }

        private void DispatcherTimerUserClose_Tick(object sender, System.EventArgs e) {
            if (moveIndexUserClose < 10) {
                Top -= 10;
                if (this.Opacity - 0.1 >= 0) {
                    this.Opacity -= 0.1;
                }
            } else {
                timerUserClose.Stop();
                this.Opacity = 0;
                MainGrid.Margin = new System.Windows.Thickness(this.Width, 0, 0, 0);
                isWindowsOpen = false;
                context.IsMainWindowVisible = false;
                this.Visibility = System.Windows.Visibility.Collapsed;
            }
            moveIndexUserClose++;
        }
    }
}
