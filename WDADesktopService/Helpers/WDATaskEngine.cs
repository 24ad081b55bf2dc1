/*
 * Owns three background features: quick-connect notification, quick-connect shortcut and firmware
 * auto-update. It turns each one on or off from its local bool setting. Initialize must receive
 * the main window before the first GetInstance, because the constructor takes that window's handle
 * and later builds replacement tasks on its dispatcher. Run starts every task whose setting is
 * true and records each switch to telemetry. After that, OnLocalSettingsChanged reacts to setting
 * changes by starting, replacing or stopping tasks, refreshing the adapter id, and cancelling an
 * interrupted firmware update.
 */
using Microsoft.WirelessDisplay.SharedLibrary.Common;
using Microsoft.WirelessDisplay.SharedLibrary.Logging;
using Microsoft.WirelessDisplay.SharedLibrary.Models.Base;
using Microsoft.WirelessDisplay.SharedLibrary.Telemetry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using WDADesktopService.WDATasks;

namespace WDADesktopService.Helpers
{
    public class WDATaskEngine
    {
        const string logFlagOfEngine = "====WDATaskEngine";
        
        static object singletonObj = new object();
        /// <summary>
        /// Set by Initialize, and must be non-null before the constructor runs.
        /// </summary>
        static Window mainWindow = null;
        static WDATaskEngine instance = null;
        /// <summary>
        /// Keyed by each task's LocalSettingName, which is also the bool setting that enables it.
        /// The stored Type lets a task that is no longer Running or Created be rebuilt.
        /// </summary>
        Dictionary<string, WDATaskInformation> taskList;
        QuickConnectDevice quickConnectDevice;
        string quickConnectDeviceId;
        IntPtr hWindow;

        public static void Initialize(Window mainWindow)
        {
            WDATaskEngine.mainWindow = mainWindow;
        }

        private WDATaskEngine()
        {
            quickConnectDevice = QuickConnectDevice.GetInstance();
            quickConnectDeviceId = LocalSettingManager.QuickConnectDeviceId;
            quickConnectDevice.UpdateDeviceId(quickConnectDeviceId);

            // EnsureHandle creates the Win32 handle even if the window has not been shown yet, so
            // the shortcut task always receives a real handle.
            hWindow = new WindowInteropHelper(mainWindow).EnsureHandle();

            // The three enable switches plus the adapter id and the interrupted-update timestamp
            // are the settings watched by OnLocalSettingsChanged.
            var settingChangingList = new List<string>()
            {
                "QuickConnectDeviceId",
                "EnableQuickConnectByShortcut",
                "EnableQuickConnectByNotification",
                "IsKeepAdapterUpToDate",
                "FwManualUpdateInterruptedTime"
            };

            LocalSettingManager.SubscribeSettingChanges(settingChangingList, OnLocalSettingsChanged);

            taskList = new Dictionary<string, WDATaskInformation>();
            var spNotification = new QuickConnectNotificationTask();
            // Dictionary.Add throws if two tasks report the same LocalSettingName.
            taskList.Add(spNotification.LocalSettingName, new WDATaskInformation { WdaTaskType = typeof(QuickConnectNotificationTask), WdaTask = spNotification });

            QuickConnectShortcutTask.WindowHandle = hWindow;
            var spShortcut = new QuickConnectShortcutTask();
            taskList.Add(spShortcut.LocalSettingName, new WDATaskInformation { WdaTaskType = typeof(QuickConnectShortcutTask), WdaTask = spShortcut });

            var fwUpdateTask = new FwAutoUpdateTask();
            taskList.Add(fwUpdateTask.LocalSettingName, new WDATaskInformation { WdaTaskType = typeof(FwAutoUpdateTask), WdaTask = fwUpdateTask });
        }

        public static WDATaskEngine GetInstance()
        {
            if (instance == null)
            {
                lock (singletonObj)
                {
                    if (instance == null)
                    {
                        instance = new WDATaskEngine();
                    }
                }
            }

            return instance;
        }

        /// <summary>
        /// A task whose setting is off is not started, but its OFF state is still recorded before
        /// the single telemetry send at the end.
        /// </summary>
        public void Run()
        {
            foreach (var it in taskList)
            {
                var enableTask = LocalSettingManager.GetLocalSettingBool(it.Key);
                if (enableTask)
                {
                    it.Value.WdaTask.StartTask();
                }

                // A setting with no telemetry mapping gets an empty key and is not recorded.
                var telemetryKeyOfTask = GetTelemetryKey(it.Key);
                if (!string.IsNullOrEmpty(telemetryKeyOfTask))
                {
                    TelemetryDataManager.SetRecordData(telemetryKeyOfTask, enableTask ? "ON" : "OFF");
                }
            }

            TelemetryDataManager.SetRecordData("ActiveAdapterID", LocalSettingManager.QuickConnectDeviceTelemetryName);

            TelemetryInfo.SendBackgroundTaskSwitch();
        }

        /// <summary>
        /// Maps an enable setting name to its telemetry field. Any other name yields an empty
        /// string.
        /// </summary>
        private string GetTelemetryKey(string taskName)
        {
            var TelemetryKey = string.Empty;

            switch (taskName)
            {
                case "EnableQuickConnectByNotification":
                    TelemetryKey = "NotificationQuickConnectStatus";
                    break;
                case "EnableQuickConnectByShortcut":
                    TelemetryKey = "ShortcutQuickConnectStatus";
                    break;
                case "IsKeepAdapterUpToDate":
                    TelemetryKey = "AutoFwUpdateStatus";
                    break;
                default:
                    break;
            }

            return TelemetryKey;
        }

        private void OnLocalSettingsChanged(List<string> changedSettings)
        {
            // A fresh interrupted-update timestamp means a manual firmware update was cut off. If
            // the stamp is under the timeout and the adapter is connected, the upgrade is
            // cancelled on a pool thread. For example, with a 2 s limit, a stamp 1 s old cancels
            // and one 5 s old does nothing.
            if (changedSettings.Contains("FwManualUpdateInterruptedTime"))
            {
                var lastFinishedManualUpdateTime = LocalSettingManager.FwManualUpdateInterruptedTime;
                var diffSeconds = (DateTimeOffset.Now - lastFinishedManualUpdateTime).TotalSeconds;
                if (diffSeconds < Constants.FwManulUpdateInterruptedTimeoutSeconds && quickConnectDevice.IsConnected)
                {
                    Task.Run(() =>
                    {
                        ModernLogging.Info(logFlagOfEngine, "App is closed during fw udpating, cancel fw udpate now.");
                        // The provider is picked by the model last reported in a connected
                        // heartbeat.
                        DeviceProviderBase.CreateDeviceProviderByDeviceType(quickConnectDevice.DeviceType).CancelUpgradeFirmware();
                    });
                }
            }

            if (changedSettings.Contains("QuickConnectDeviceId"))
            {
                quickConnectDeviceId = LocalSettingManager.QuickConnectDeviceId;
                // An empty id is ignored, so the device keeps its previous id.
                if (!string.IsNullOrEmpty(quickConnectDeviceId))
                {
                    ModernLogging.Info(logFlagOfEngine, $"QuickConnectDeviceId is changed to {quickConnectDeviceId}");
                    quickConnectDevice.UpdateDeviceId(quickConnectDeviceId);
                }
            }

            var keys = new List<string>(taskList.Keys);
            for (int i = 0; i < keys.Count; ++i)
            {
                var key = keys[i];
                var wdaTaskInfo = taskList[key];
                // Only tasks whose own enable setting is in the change list are touched.
                if (changedSettings.Contains(key))
                {
                    if (LocalSettingManager.GetLocalSettingBool(key))
                    {
                        ModernLogging.Info(logFlagOfEngine, $"Customer enable {key} function, current task is {wdaTaskInfo.WdaTask.Status}.");
                        // A task that is neither Running nor Created, for example one that has
                        // completed or faulted, is replaced by a new instance of the stored type
                        // and started. A Created task is just started, and a Running one is left
                        // alone.
                        if ((TaskStatus.Running != wdaTaskInfo.WdaTask.Status) && (TaskStatus.Created != wdaTaskInfo.WdaTask.Status))
                        {
                            ModernLogging.Info(logFlagOfEngine, $"{key} status is neither Running nor Created, create task and start.");
                            // Created through the main window's dispatcher, so the new task's
                            // constructor runs on the UI thread.
                            wdaTaskInfo.WdaTask = mainWindow.Dispatcher.Invoke(() => Activator.CreateInstance(wdaTaskInfo.WdaTaskType) as WDATask);
                            wdaTaskInfo.WdaTask.StartTask();
                        }
                        else if (TaskStatus.Created == wdaTaskInfo.WdaTask.Status)
                        {
                            ModernLogging.Info(logFlagOfEngine, $"{key} status is created, start task");
                            wdaTaskInfo.WdaTask.StartTask();
                        }
                    }
                    else
                    {
                        ModernLogging.Info(logFlagOfEngine, $"Customer disable {key} function, current task is {wdaTaskInfo.WdaTask.Status}.");
                        // Disabling stops only a Running task, so a Created task stays unstarted.
                        if (TaskStatus.Running == wdaTaskInfo.WdaTask.Status)
                        {
                            ModernLogging.Info(logFlagOfEngine, $"Stop task {key}");
                            wdaTaskInfo.WdaTask.StopTask();
                        }
                    }
                }
            }
        }
    }
}
