/*
 * Turns status reports for the approved adapter into quick-connect states that drive the connect
 * pop-up. StartTask subscribes to the shared QuickConnectDevice status event and starts scanning,
 * and each report then sets a state on the shared QuickConnectStateManager and refreshes the UI.
 * An out-of-range report arms a 120-second timer, and the adapter counts as gone only when that
 * timer fires. Only after that does a ReadyToConnect report raise the notification. Session lock
 * and unlock are tracked so that a notification due while locked is held back and shown on the
 * first ReadyToConnect after unlock.
 */
using System;
using System.Windows;
using Microsoft.Win32;
using Microsoft.WirelessDisplay.SharedLibrary.Helper;
using Microsoft.WirelessDisplay.SharedLibrary.Logging;
using Microsoft.WirelessDisplay.SharedLibrary.ViewModels;
using WDADesktopService.Helpers;
using WDADesktopService.WdaServiceStates;

namespace WDADesktopService.WDATasks
{
    public class QuickConnectNotificationTask : WDATask
    {
        private const string logFlag = "++++QC_Notification";

        private QuickConnectDevice quickConnectDevice;

        private QuickConnectStateManager quickConnectStateMgr;

        /// <summary>
        /// DispatcherTimer, so its Tick runs on the dispatcher of the thread that built this
        /// object.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer confirmOutOfRangeTimer = new System.Windows.Threading.DispatcherTimer();

        /// <summary>
        /// True when the adapter has not been seen since StartTask, or has stayed out of range for
        /// the full timer. A notification is offered only while this is true, so a short dropout
        /// that ends in ReadyToConnect raises no new pop-up.
        /// </summary>
        private bool isOutOfRangeConfirmed;

        private bool isSessionLocked;

        /// <summary>
        /// Set when a notification was due while the session was locked. It is cleared when that
        /// notification is finally shown.
        /// </summary>
        private bool isNotificationPendingAtLockScreen;

        /// <summary>
        /// The SessionSwitch subscription is made once per instance and is never removed, so lock
        /// state is tracked even while the task is stopped.
        /// </summary>
        public QuickConnectNotificationTask()
        {
            this.LocalSettingName = "EnableQuickConnectByNotification";
            this.quickConnectDevice = QuickConnectDevice.GetInstance();
            this.quickConnectStateMgr = QuickConnectStateManager.GetInstance();

            // timer to confirm out of range.
            this.confirmOutOfRangeTimer.Interval = TimeSpan.FromSeconds(Constants.BlockNotificationTimerIntervalSeconds);
            this.confirmOutOfRangeTimer.Tick += OnBeaconOutOfRangeTimerTick;

            SystemEvents.SessionSwitch += OnSessionSwitch;
        }

        public override void StartTask()
        {
            ModernLogging.Info(logFlag, "StartTask");

            // Starting as confirmed lets the first ReadyToConnect after start raise the
            // notification without waiting for the timer.
            this.isOutOfRangeConfirmed = true;
            this.isSessionLocked = false;
            this.isNotificationPendingAtLockScreen = false;

            // Removing before adding keeps a single subscription when StartTask runs more than
            // once.
            QuickConnectDevice.DeviceStatusChangeEvent -= this.OnDeviceStatusChange;
            QuickConnectDevice.DeviceStatusChangeEvent += this.OnDeviceStatusChange;

            this.quickConnectDevice.StartScanning();

            base.StartTask();
        }

        public override void StopTask()
        {
            ModernLogging.Info(logFlag, "StopTask");

            QuickConnectDevice.DeviceStatusChangeEvent -= this.OnDeviceStatusChange;
            this.confirmOutOfRangeTimer.Stop();

            this.quickConnectDevice.StopScanning();

            base.StopTask();
        }

        private void OnDeviceStatusChange(DeviceConnectionStatus status)
        {
            // Reports about any device other than the approved one are dropped before any state is
            // read or changed.
            if (!this.quickConnectDevice.WhiteListDeviceId.Contains(this.quickConnectDevice.MacAddress))
            {
                ModernLogging.Info(logFlag, $"Current device {this.quickConnectDevice.MacAddress} is not the white list device {this.quickConnectDevice.WhiteListDeviceId}, ignore.");
                return;
            }

            IQuickConnectState previousState = this.quickConnectStateMgr.GetState();
            ModernLogging.Info(logFlag, $"OnDeviceStatusChange. Status is {status}, previousState is {previousState}");

            // A connect is in progress, for example one started by the shortcut task. Status
            // changes are ignored so they cannot replace ConnectingState.
            if (previousState is ConnectingState)
            {
                return;
            }

            // Any new report cancels a pending out-of-range confirmation. For example, OutOfRange
            // followed by Connected 30 seconds later never reaches OutOfRangeState.
            this.confirmOutOfRangeTimer.Stop();
            var quickConnectDeviceName = this.quickConnectDevice.DeviceName;
            switch (status)
            {
                case DeviceConnectionStatus.OutOfRange:
                    // With a UDP heartbeat, out of range at once counts as an intended disconnect,
                    // before the timer confirms anything.
                    if (DeviceHeartbeatType.UDP == this.quickConnectDevice.HeartbeatType)
                    {
                        ModernLogging.Info(logFlag, "set IntendDisconnectedState because of UDP OutOfRange");
                        this.quickConnectStateMgr.SetState(new IntendDisconnectedState(), quickConnectDeviceName);
                    }

                    ModernLogging.Info(logFlag, "start Timer to confirm OutOfRange");
                    // Clearing the flag blocks notifications until the timer confirms the adapter
                    // is really gone.
                    this.isOutOfRangeConfirmed = false;
                    this.confirmOutOfRangeTimer.Start();

                    break;

                case DeviceConnectionStatus.Connected:
                    // Connected is treated as projecting. ConnectedState is set unless it is already
                    // set or a PendingRebootState is active, which is kept.
                    if (!(previousState is ConnectedState) && !(previousState is PendingRebootState))
                    {
                        ModernLogging.Info(logFlag, $"set connected state for {quickConnectDeviceName}");
                        this.quickConnectStateMgr.SetState(new ConnectedState(), quickConnectDeviceName);
                        this.quickConnectStateMgr.UpdateUI();
                    }

                    break;

                case DeviceConnectionStatus.ReadyToConnect:
                    // A notification held back during lock is shown here, whatever the previous
                    // state was, on the first ReadyToConnect after unlock.
                    if (!this.isSessionLocked && this.isNotificationPendingAtLockScreen)
                    {
                        ModernLogging.Info(logFlag, "Session is unlocked and pop up the notification which was pending in SessionLock.");
                        this.isNotificationPendingAtLockScreen = false;
                        this.quickConnectStateMgr.SetState(new ReadyForNotificationAndShortcutState(), quickConnectDeviceName);
                        this.quickConnectStateMgr.UpdateUI();
                    }
                    else if (!(previousState is ReadyForNotificationAndShortcutState) &&
                        !(previousState is IntendDisconnectedState) &&
                        !(previousState is ConnectFailAsNoDeviceState))
                    {
                        // This branch runs only when the previous state is not
                        // ReadyForNotificationAndShortcut, IntendDisconnected or
                        // ConnectFailAsNoDevice, so repeated ReadyToConnect reports do not raise
                        // the notification again. Coming from ConnectedState, ReadyToConnect means
                        // the projection ended, so it is recorded as an intended disconnect and no
                        // pop-up is shown.
                        if (previousState is ConnectedState)
                        {
                            ModernLogging.Info(logFlag, "set IntendDisconnectedState because change from ConnectedState to ReadyToConnect");
                            this.quickConnectStateMgr.SetState(new IntendDisconnectedState(), quickConnectDeviceName);
                        }
                        else
                        {
                            // A pop-up needs both a confirmed absence and the manager's
                            // permission. Otherwise the report changes nothing.
                            if (this.isOutOfRangeConfirmed && this.quickConnectStateMgr.IsNotificationAllowed)
                            {
                                if (this.isSessionLocked)
                                {
                                    ModernLogging.Info(logFlag, "Notification is pending at lock screen.");
                                    this.isNotificationPendingAtLockScreen = true;
                                }
                                else
                                {
                                    ModernLogging.Info(logFlag, "Pop up notification.");
                                    this.quickConnectStateMgr.SetState(new ReadyForNotificationAndShortcutState(), quickConnectDeviceName);
                                    this.quickConnectStateMgr.UpdateUI();
                                }
                            }
                        }
                    }
                    else
                    {
                        ModernLogging.Info(logFlag, $"Do nothing because the previous is {previousState}");
                    }

                    break;
            }
        }

        /// <summary>
        /// Fires once, because it stops itself, 120 seconds after the last OutOfRange report if no
        /// other report came in between. It sets OutOfRangeState without a device name and
        /// re-enables notifications.
        /// </summary>
        private void OnBeaconOutOfRangeTimerTick(object sender, EventArgs e)
        {
            ModernLogging.Info(logFlag, "OnBeaconOutOfRangeTimerTick stop. set OutOfRangeState and set isOutOfRangeConfirmed = true");
            this.confirmOutOfRangeTimer.Stop();
            this.quickConnectStateMgr.SetState(new OutOfRangeState());
            this.quickConnectStateMgr.UpdateUI();
            this.isOutOfRangeConfirmed = true;
        }

        /// <summary>
        /// Only lock and unlock are handled. Unlocking does not show a held-back pop-up by itself;
        /// the next ReadyToConnect report does.
        /// </summary>
        private void OnSessionSwitch(object sender, SessionSwitchEventArgs e)
        {
            switch (e.Reason)
            {
                case SessionSwitchReason.SessionLock:
                    ModernLogging.Info(logFlag, "SessionLock");
                    this.isSessionLocked = true;
                    break;
                case SessionSwitchReason.SessionUnlock:
                    ModernLogging.Info(logFlag, "SessionUnlock");
                    this.isSessionLocked = false;
                    break;
            }
        }
    }
}
