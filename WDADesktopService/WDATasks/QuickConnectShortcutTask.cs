/*
 * Watches raw keyboard input for Win+Shift+K and toggles the approved adapter between projecting
 * and disconnected. A static RawInputDetector is built when WindowHandle is set, and it must exist
 * before StartTask subscribes to its key events. Key-down and key-up events keep three flags. When
 * all three are set and no operation is busy, QuickConnect runs on a new task and either projects
 * through QuickConnectDevice or sends a disconnect request to the adapter, recording telemetry. It
 * then waits until a device status event or a 25-second timer clears its busy flag, and afterwards
 * delays ten more seconds.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Win32;
using Microsoft.WirelessDisplay.SharedLibrary.Common;
using Microsoft.WirelessDisplay.SharedLibrary.Helper;
using Microsoft.WirelessDisplay.SharedLibrary.Logging;
using Microsoft.WirelessDisplay.SharedLibrary.Telemetry;
using WDADesktopService.Helpers;
using WDADesktopService.RawInput;
using WDADesktopService.WdaServiceStates;

namespace WDADesktopService.WDATasks
{
    public class QuickConnectShortcutTask : WDATask
    {
        private const string logFlagOfShortcut = "----QC_Shortcut";

        /// <summary>
        /// Static, so it is shared by all instances, and the last non-zero WindowHandle assignment
        /// replaces it.
        /// </summary>
        private static RawInputDetector rawInputDetector;

        private QuickConnectStateManager quickConnectStateMgr;

        private QuickConnectDevice quickConnectDevice;

        /// <summary>
        /// Each of these three flags is set on key-down and cleared on key-up. The shortcut fires
        /// only while all three are true.
        /// </summary>
        private bool isWinKeyPressed;

        private bool isShiftKeyPressed;

        private bool isKKeyPressed;

        /// <summary>
        /// Caps how long a connect or disconnect waits for a status report: 25 seconds after it
        /// starts, both busy flags are cleared.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer ShortcutTimeoutTimer = new System.Windows.Threading.DispatcherTimer();

        /// <summary>
        /// While this, isDisconnecting or isQuickConnectRunning is true, GetShortcutBusyState
        /// refuses new shortcut runs.
        /// </summary>
        private bool isConnecting;

        private bool isDisconnecting;

        /// <summary>
        /// Set by the key event that starts a run and cleared when QuickConnect has ended, its
        /// closing ten-second delay included.
        /// </summary>
        private bool isQuickConnectRunning;

        public QuickConnectShortcutTask()
        {
            LocalSettingName = "EnableQuickConnectByShortcut";
            this.quickConnectDevice = QuickConnectDevice.GetInstance();
            this.quickConnectStateMgr = QuickConnectStateManager.GetInstance();

            // timer to reset the isConnecting/isDisconnecting flag
            ShortcutTimeoutTimer.Interval = TimeSpan.FromSeconds(Helpers.Constants.ShortcutExecutionTimeoutSeconds);
            ShortcutTimeoutTimer.Tick += ShortcutTimeoutTimer_Tick;

            SystemEvents.SessionSwitch += OnSessionSwitch;
        }

        /// <summary>
        /// Only unlock is handled, and the busy flags are left unchanged.
        /// </summary>
        private void OnSessionSwitch(object sender, SessionSwitchEventArgs e)
        {
            if (e.Reason == SessionSwitchReason.SessionUnlock)
            {
                ModernLogging.Info(logFlagOfShortcut, "SessionUnlock, reset key flags.");

                // Reset the key flag in case the key up event is missed.
                this.isWinKeyPressed = false;
                this.isShiftKeyPressed = false;
                this.isKKeyPressed = false;
            }
        }

        /// <summary>
        /// Write-only. A zero handle is ignored and keeps any earlier detector. Each non-zero
        /// handle builds a new detector on that window that reports only the Win, Shift and K keys.
        /// </summary>
        public static IntPtr WindowHandle
        {
            set
            {
                if (value != IntPtr.Zero)
                {
                    rawInputDetector = new RawInputDetector(value, false);
                    rawInputDetector.SetFilterForKeyPressedEvent(
                        Keys.LWin, Keys.RWin,
                        Keys.ShiftKey, Keys.LShiftKey, Keys.RShiftKey,
                        Keys.K);
                }
            }
        }

        public override void StartTask()
        {
            ModernLogging.Info(logFlagOfShortcut, "StartTask");

            // StartTask fails fast when WindowHandle was never set, because key events need the
            // detector.
            if (rawInputDetector == null)
            {
                throw new NullReferenceException("RawInputDetector is null because WindowHandle is not assigned.");
            }

            this.isConnecting = false;
            this.isDisconnecting = false;

            // Removing before adding keeps a single subscription when StartTask runs more than
            // once.
            rawInputDetector.KeyPressedEvent -= this.RawInputDetector_OnKeyPressedEvent;
            rawInputDetector.KeyPressedEvent += this.RawInputDetector_OnKeyPressedEvent;

            this.quickConnectDevice.StartScanning();

            base.StartTask();
        }

        public override void StopTask()
        {
            ModernLogging.Info(logFlagOfShortcut, "StopTask");

            // Stopping ends key handling and scanning only; a QuickConnect already running
            // continues to its end.
            rawInputDetector.KeyPressedEvent -= this.RawInputDetector_OnKeyPressedEvent;

            this.quickConnectDevice.StopScanning();

            base.StopTask();
        }

        /// <summary>
        /// Picks connect or disconnect from the current device data, runs it, then blocks until the
        /// busy flag is cleared by a status event or by the timeout.
        /// </summary>
        private async Task QuickConnect()
        {
            ModernLogging.Info(logFlagOfShortcut, "QuickConnect");

            ModernLogging.Info(logFlagOfShortcut, $"IsConnected: {this.quickConnectDevice.IsConnected}, WhiteList: {this.quickConnectDevice.WhiteListDeviceId}, macaddress: {this.quickConnectDevice.MacAddress}");

            // Another connect is already under way, so the shortcut does nothing.
            if (this.quickConnectStateMgr.GetState() is ConnectingState)
            {
                return;
            }

            // Disconnect is chosen only when the MAC is known, the device is marked connected and
            // the MAC is in the approved list. For example, IsConnected true with a MAC that is
            // not approved still takes the connect path.
            if (this.quickConnectDevice.MacAddress == null || !this.quickConnectDevice.IsConnected || !this.quickConnectDevice.WhiteListDeviceId.Contains(this.quickConnectDevice.MacAddress))
            {
                // Stopping first keeps a tick left over from an earlier run from clearing the new
                // flag. The timer restarts only after Project returns, so the 25 seconds count
                // from the end of the projection attempt.
                this.ShortcutTimeoutTimer.Stop();
                this.isConnecting = true;

                ModernLogging.Info(logFlagOfShortcut, $"Shortcut to connect {this.quickConnectDevice.DeviceName}.");

                // ConnectingState also makes the notification task ignore status reports until the
                // state changes.
                this.quickConnectStateMgr.SetState(new ConnectingState(), this.quickConnectDevice.DeviceName);
                this.quickConnectStateMgr.UpdateUI();

                await this.Project();

                this.ShortcutTimeoutTimer.Start();
                // Subscribing only after Project returns means reports that arrive during
                // projection are not seen here. The next Connected report ends the wait.
                QuickConnectDevice.DeviceStatusChangeEvent -= this.OnDeviceStatusChange;
                QuickConnectDevice.DeviceStatusChangeEvent += this.OnDeviceStatusChange;

                // Polls every 500 ms. Only Connected or the timer tick clears isConnecting; other
                // reports clear isDisconnecting and leave this wait running.
                while (this.isConnecting)
                {
                    await Task.Delay(Helpers.Constants.ShortcutStateCheckMilliseconds);
                }

                this.ShortcutTimeoutTimer.Stop();
                QuickConnectDevice.DeviceStatusChangeEvent -= this.OnDeviceStatusChange;
            }
            else  // Disconnect
            {
                this.ShortcutTimeoutTimer.Stop();
                this.isDisconnecting = true;

                // Timing of the disconnect is bracketed by this call with false and the call with
                // true after the request.
                TelemetryDataManager.RecordTime("DisconnectCompleteInMiliSeconds", false);

                ModernLogging.Info(logFlagOfShortcut, $"Shortcut to disconnect {this.quickConnectDevice.DeviceName}, IP: {this.quickConnectDevice.DeviceIp}");

                // The provider is picked by the model name from the latest UDP heartbeat data. Its
                // IPAddress receives a full HTTPS URL built from the device IP.
                var device = Microsoft.WirelessDisplay.SharedLibrary.Models.Base.DeviceProviderBase.CreateDeviceProviderByModelName(DeviceUDPHeartbeatManager.GetUDPHeartbeatData().ModelName);
                device.IPAddress = "https://" + this.quickConnectDevice.DeviceIp + "/cgi-bin/msupload.sh";
                var result = await device.DisconnectAdapter();
                // Result 0 is recorded as Success, ERROR_NEED_GENCODE as Cancel, and any other
                // value as Fail.
                if (result == 0)
                {
                    TelemetryDataManager.SetRecordData("ShortcutDisconnectResult", (int)ConnectDisconnectResultType.Success);
                }
                else if (result == (int)RecoverableErrors.ERROR_NEED_GENCODE)
                {
                    TelemetryDataManager.SetRecordData("ShortcutDisconnectResult", (int)ConnectDisconnectResultType.Cancel);
                }
                else
                {
                    TelemetryDataManager.SetRecordData("ShortcutDisconnectResult", (int)ConnectDisconnectResultType.Fail);
                }

                TelemetryDataManager.RecordTime("DisconnectCompleteInMiliSeconds", true);
                TelemetryDataManager.SetRecordData("ActiveAdapterID", LocalSettingManager.QuickConnectDeviceTelemetryName);
                TelemetryInfo.SendQCShortcutDisconnect();

                // Cleared whatever the result was, so the next shortcut press takes the connect
                // path.
                this.quickConnectDevice.IsConnected = false;

                this.ShortcutTimeoutTimer.Start();
                QuickConnectDevice.DeviceStatusChangeEvent -= this.OnDeviceStatusChange;
                QuickConnectDevice.DeviceStatusChangeEvent += this.OnDeviceStatusChange;

                // Ends on any report other than Connected, or when the timer ticks.
                while (this.isDisconnecting)
                {
                    await Task.Delay(Helpers.Constants.ShortcutStateCheckMilliseconds);
                }

                this.ShortcutTimeoutTimer.Stop();
                QuickConnectDevice.DeviceStatusChangeEvent -= this.OnDeviceStatusChange;
            }

            // If connected or disconnected successfully, we still give it another 10 seconds to ignore keys.
            await Task.Delay(Helpers.Constants.ShortcutCoolDownSeconds * 1000);
        }

        /// <summary>
        /// Projects to the adapter, then records the result. Success sets ConnectedState and marks
        /// the device connected. Failure sets ConnectFailAsNoDeviceState and leaves IsConnected
        /// unchanged. Telemetry is sent in both cases.
        /// </summary>
        private async Task Project()
        {
            ModernLogging.Info(logFlagOfShortcut, "Projecting");

            TelemetryDataManager.RecordTime("ProjectCompleteInMiliSeconds", false);

            var result = await this.quickConnectDevice.StartProjecting();

            TelemetryDataManager.RecordTime("ProjectCompleteInMiliSeconds", true);

            if (result == ProjectingResult.Success)
            {
                ModernLogging.Info(logFlagOfShortcut, "Project success");

                TelemetryDataManager.SetRecordData("ShortcutProjectResult", (int)ConnectDisconnectResultType.Success);

                this.quickConnectStateMgr.SetState(new ConnectedState(), this.quickConnectDevice.DeviceName);
                this.quickConnectStateMgr.UpdateUI();
                this.quickConnectDevice.IsConnected = true;
            }
            else
            {
                ModernLogging.Info(logFlagOfShortcut, "Project fail");

                TelemetryDataManager.SetRecordData("ShortcutProjectResult", (int)ConnectDisconnectResultType.Fail);

                this.quickConnectStateMgr.SetState(new ConnectFailAsNoDeviceState(), this.quickConnectDevice.DeviceName);
                this.quickConnectStateMgr.UpdateUI();
            }

            TelemetryDataManager.SetRecordData("ActiveAdapterID", LocalSettingManager.QuickConnectDeviceTelemetryName);
            TelemetryInfo.SendQCShortcutProject();
        }

        private bool GetShortcutBusyState()
        {
            ModernLogging.Info(logFlagOfShortcut, $"GetShortcutBusyState: isConnecting {this.isConnecting}, isDisconnecting {this.isDisconnecting}, isQuickConnectRunning {this.isQuickConnectRunning}.");
            return this.isConnecting || this.isDisconnecting || this.isQuickConnectRunning;
        }

        /// <summary>
        /// A key-down sets its key's flag and a key-up clears it, so the three keys can be pressed
        /// in any order. Each key-down that arrives while all three flags are set and nothing is
        /// busy starts a run.
        /// </summary>
        private void RawInputDetector_OnKeyPressedEvent(object sender, KeyPressedEventArg e)
        {
            if (e.IsPressed)
            {
                switch ((Keys)e.VKey)
                {
                    case Keys.LWin:
                    case Keys.RWin:
                        ModernLogging.Info(logFlagOfShortcut, $">> >> >> {(Keys)e.VKey}");
                        this.isWinKeyPressed = true;
                        break;

                    case Keys.ShiftKey:
                    case Keys.LShiftKey:
                    case Keys.RShiftKey:
                        ModernLogging.Info(logFlagOfShortcut, $">> >> {(Keys)e.VKey}");
                        this.isShiftKeyPressed = true;
                        break;

                    case Keys.K:
                        ModernLogging.Info(logFlagOfShortcut, $">> {(Keys)e.VKey}");
                        this.isKKeyPressed = true;
                        break;
                }

                // The run is marked busy here, before the next key event, so a key repeat cannot
                // start a second one. A run that throws is logged and leaves nothing busy.
                if (this.isWinKeyPressed && this.isShiftKeyPressed && this.isKKeyPressed  && !this.GetShortcutBusyState())
                {
                    this.isQuickConnectRunning = true;
                    Task newTask = new Task(async () =>
                    {
                        ModernLogging.Info(logFlagOfShortcut, $"Shortcut is pressed, quick connect.");
                        try
                        {
                            await this.QuickConnect();
                        }
                        catch (Exception ex)
                        {
                            ModernLogging.Error(logFlagOfShortcut, ex);
                            this.isConnecting = false;
                            this.isDisconnecting = false;
                        }
                        finally
                        {
                            this.isQuickConnectRunning = false;
                        }
                    });

                    newTask.Start();
                }
            }
            else
            {
                switch ((Keys)e.VKey)
                {
                    case Keys.LWin:
                    case Keys.RWin:
                        ModernLogging.Info(logFlagOfShortcut, $"<< << << {(Keys)e.VKey}");
                        this.isWinKeyPressed = false;
                        break;

                    case Keys.ShiftKey:
                    case Keys.LShiftKey:
                    case Keys.RShiftKey:
                    // Keys.Shift is matched only on release, not on press.
                    case Keys.Shift:
                        ModernLogging.Info(logFlagOfShortcut, $"<< << {(Keys)e.VKey}");
                        this.isShiftKeyPressed = false;
                        break;

                    case Keys.K:
                        ModernLogging.Info(logFlagOfShortcut, $"<< {(Keys)e.VKey}");
                        this.isKKeyPressed = false;
                        break;
                }
            }
        }

        /// <summary>
        /// Subscribed only while QuickConnect waits. Connected ends a connect wait, and every other
        /// status ends a disconnect wait.
        /// </summary>
        private void OnDeviceStatusChange(DeviceConnectionStatus status)
        {
            if (status == DeviceConnectionStatus.Connected)
            {
                ModernLogging.Info(logFlagOfShortcut, $"OnDeviceStatusChange, {status}, set isConnecting = false");
                this.isConnecting = false;
            }
            else
            {
                ModernLogging.Info(logFlagOfShortcut, $"OnDeviceStatusChange, {status}, set isDisconnecting = false");
                this.isDisconnecting = false;
            }
        }

        /// <summary>
        /// Clears both flags so that a run whose status report never arrives stops waiting after 25
        /// seconds.
        /// </summary>
        private void ShortcutTimeoutTimer_Tick(object sender, EventArgs e)
        {
            ModernLogging.Info(logFlagOfShortcut, $"ShortcutTimeoutTimer_Tick, set isConnecting = false and isDisconnecting = false");
            this.isConnecting = false;
            this.isDisconnecting = false;
        }
    }
}
