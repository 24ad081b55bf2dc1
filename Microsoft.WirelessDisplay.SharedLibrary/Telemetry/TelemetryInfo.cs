/*
 * Collects the app's telemetry calls into static methods. Each method stages one or more
 * properties, counts or time metrics against a named event on the shared TelemetryHelper.Instance,
 * then calls Send. Event names sit in a private nested class, so outside code reaches them only
 * through these methods; the public Keys, Values and enums supply the strings and numbers that
 * other code records and these methods report. The methods from SendAppLaunch onward first return
 * when IsEnable is false, then pull most values with AddPropertiesByCacheData and
 * AddMetricsTimeByCacheData, so what they send comes from data recorded earlier under the same
 * Keys (SearchDeviceFail shows this pairing with TelemetryDataManager.RecordTime). Two methods use
 * static flags so they send at most once, and SearchDeviceFail swallows its own exceptions after
 * logging them.
 */
using Microsoft.WirelessDisplay.SharedLibrary.Logging;
using Microsoft.WirelessDisplay.SharedLibrary.Models;
using Microsoft.WirelessDisplay.SharedLibrary.Models.Base;
using System;
using System.Collections.Generic;
using System.Text;

namespace Microsoft.WirelessDisplay.SharedLibrary.Telemetry
{
    /// <summary>
    /// Every member is a constant, a nested type, a static field or a static method, so callers use
    /// the class without creating an instance.
    /// </summary>
    public class TelemetryInfo
    {
        #region EventName
        /// <summary>
        /// No access modifier is given, so this nested class is private and only the methods below
        /// can name an event. Each constant is built with nameof, so its string equals its
        /// identifier: renaming a constant changes the event name that is sent.
        /// </summary>
        class EventName
        {
            public const string RunningOS = nameof(RunningOS);
            public const string ActiveAdapterType = nameof(ActiveAdapterType);
            public const string AdapterPINCode = nameof(AdapterPINCode);
            public const string FirmwareVersionNumberAtStart = nameof(FirmwareVersionNumberAtStart);

            /// <summary>
            /// One event name shared by the start, finish and failed firmware-update methods; the
            /// three are told apart only by which Keys entry each sets to Clicked.
            /// </summary>
            public const string FirmwareUpdateTable = nameof(FirmwareUpdateTable);

            public const string CreatePasswordCount = nameof(CreatePasswordCount);
            public const string ClearPasswordCount = nameof(ClearPasswordCount);
            public const string SetupLinkCount = nameof(SetupLinkCount);
            public const string TroubleshootingCount = nameof(TroubleshootingCount);
            public const string NotificationClickCount = nameof(NotificationClickCount);
            /// <summary>
            /// Filled by SendMultipleAdapterHistoryTable with the adapter count, adapter type name
            /// and firmware version.
            /// </summary>
            public const string MultipleAdapterHistoryTable = nameof(MultipleAdapterHistoryTable);
            public const string AdapterOverscanValueChangedCount = nameof(AdapterOverscanValueChangedCount);
            public const string HttpSearchSucceedCount = nameof(HttpSearchSucceedCount);
            public const string WifiDirectSearchSucceedCount = nameof(WifiDirectSearchSucceedCount);
            public const string ShowNoDevicePageCount = nameof(ShowNoDevicePageCount);
            public const string UpdateDeviceUseSameImage = nameof(UpdateDeviceUseSameImage);

            /// <summary>
            /// In this file, the names from here down are sent only by methods that return early
            /// when TelemetryHelper.Instance.IsEnable is false.
            /// </summary>
            public const string AppLaunch = nameof(AppLaunch);
            public const string SearchDeviceSucceed = nameof(SearchDeviceSucceed);
            public const string SearchDeviceFail = nameof(SearchDeviceFail);
            public const string FreRun = nameof(FreRun);
            public const string UserAction = nameof(UserAction);
            public const string UploadCustomizedWallpaper = nameof(UploadCustomizedWallpaper);
            public const string BackgroundTaskSwitch = nameof(BackgroundTaskSwitch);
            public const string QCNotificationPopUp = nameof(QCNotificationPopUp);
            public const string QCNotificationProject = nameof(QCNotificationProject);
            public const string QCShortcutProject = nameof(QCShortcutProject);
            public const string QCShortcutDisconnect = nameof(QCShortcutDisconnect);
            public const string FwRestartNotificationPopUp = nameof(FwRestartNotificationPopUp);
            public const string FwVersionInField = nameof(FwVersionInField);
            public const string FwUpdate = nameof(FwUpdate);
            public const string FwUpdateNotificationPopUp = nameof(FwUpdateNotificationPopUp);
        }
        #endregion

        #region Keys
        /// <summary>
        /// Key strings serve two roles. They name the properties and metrics attached to an event,
        /// and they name the slots read through TelemetryDataManager.GetRecordData and RecordTime
        /// and through the ByCacheData helpers. The same string therefore links what other code
        /// records with what these methods send. Most use nameof; where a literal is used, the sent
        /// string can differ from the identifier.
        /// </summary>
        public class Keys
        {
            public const string ActiveAdapterID = nameof(ActiveAdapterID);
            public const string PINCodeID = nameof(PINCodeID);
            public const string UpdateCount = nameof(UpdateCount);
            /// <summary>
            /// A literal, but it equals what nameof would give; SendDeviceInfo attaches the current
            /// version under it on FirmwareVersionNumberAtStart.
            /// </summary>
            public const string Version = "Version";
            public const string FirmwareUpdateStartCount = nameof(FirmwareUpdateStartCount);
            public const string FirmwareUpdateFinishCount = nameof(FirmwareUpdateFinishCount);
            public const string FirmwareUpdateFailedCount = nameof(FirmwareUpdateFailedCount);
            public const string FirmwareVersion = nameof(FirmwareVersion);
            public const string DataReturnTime = nameof(DataReturnTime);
            public const string IsTimeout = nameof(IsTimeout);
            public const string AdapterType = nameof(AdapterType);
            public const string FWVersionNumber = nameof(FWVersionNumber);
            public const string AdapterCounter = nameof(AdapterCounter);
            public const string DetectDeviceErrorDetail = nameof(DetectDeviceErrorDetail);
            public const string DetectDeviceErrorCode = nameof(DetectDeviceErrorCode);
            public const string RunningOSNumber = nameof(RunningOSNumber);
            public const string RunningOSType = nameof(RunningOSType);
            public const string AppVersion = nameof(AppVersion);
            public const string LaunchType = nameof(LaunchType);
            public const string LaunchTimes = nameof(LaunchTimes);
            public const string FWVersion = nameof(FWVersion);
            public const string DeviceFoundMethod = nameof(DeviceFoundMethod);
            public const string ConnectionType = nameof(ConnectionType);
            public const string WiFiStatus = nameof(WiFiStatus);
            public const string DeviceFoundTimeInMiliSeconds = nameof(DeviceFoundTimeInMiliSeconds);
            public const string FailPageRenderedInMiliSeconds = nameof(FailPageRenderedInMiliSeconds);
            public const string WiFiSet = nameof(WiFiSet);
            public const string NotificationQuickConnectChanged = nameof(NotificationQuickConnectChanged);
            public const string ShortcutQuickConnectChanged = nameof(ShortcutQuickConnectChanged);
            public const string NotificationQuickConnect = nameof(NotificationQuickConnect);
            public const string ShortcutQuickConnect = nameof(ShortcutQuickConnect);
            public const string WiFiPageSpentTimeInMiliSeconds = nameof(WiFiPageSpentTimeInMiliSeconds);
            public const string QuickConnectPageSpentTimeInMiliSeconds = nameof(QuickConnectPageSpentTimeInMiliSeconds);
            public const string TelemetryPageSpentTimeInMiliSeconds = nameof(TelemetryPageSpentTimeInMiliSeconds);
            public const string FeatureName = nameof(FeatureName);
            public const string FeatureNewValue = nameof(FeatureNewValue);
            /// <summary>
            /// The sent key is "Result", not the identifier's name, so searching the sent data for
            /// WallpaperUploadResult will not match.
            /// </summary>
            public const string WallpaperUploadResult = "Result";
            public const string WallpaperUploadTimeInMiliSeconds = nameof(WallpaperUploadTimeInMiliSeconds);
            /// <summary>
            /// These four hold result codes "0" to "3" rather than key names. The sent data carries
            /// only the digit, so the meaning of each code rests on this table.
            /// </summary>
            public const string WallpaperUploadResultSuccess = "0";
            public const string WallpaperUploadResultFail404 = "1";
            public const string WallpaperUploadResultFailTimeout = "2";
            public const string WallpaperUploadResultFailNotSupport = "3";

            public const string NotificationQuickConnectStatus = nameof(NotificationQuickConnectStatus);
            public const string ShortcutQuickConnectStatus = nameof(ShortcutQuickConnectStatus);
            public const string AutoFwUpdateStatus = nameof(AutoFwUpdateStatus);
            public const string ActTimeSincePopUpInMiliSeconds = nameof(ActTimeSincePopUpInMiliSeconds);
            public const string ProjectCompleteInMiliSeconds = nameof(ProjectCompleteInMiliSeconds);
            public const string DisconnectCompleteInMiliSeconds = nameof(DisconnectCompleteInMiliSeconds);
            public const string PopUpAction = nameof(PopUpAction);
            public const string NotificationProjectResult = nameof(NotificationProjectResult);
            public const string ShortcutProjectResult = nameof(ShortcutProjectResult);
            public const string ShortcutDisconnectResult = nameof(ShortcutDisconnectResult);
            public const string PendingRestart = nameof(PendingRestart);
            /// <summary>
            /// The sent key is "FwVersion", not the identifier. SendFwVersionInField reads and
            /// sends it, while SearchDeviceSucceed uses the separate FWVersion key.
            /// </summary>
            public const string InFieldFwVersion = "FwVersion";
            public const string UpdateMode = nameof(UpdateMode);
            public const string FwVersionBeforeUpdate = nameof(FwVersionBeforeUpdate);
            public const string FwVersionToBeUpdated = nameof(FwVersionToBeUpdated);
            public const string FwBinaryPostCompleteInMilisecond = nameof(FwBinaryPostCompleteInMilisecond);
            public const string FwBinarySaveCompleteInMilisecond = nameof(FwBinarySaveCompleteInMilisecond);
            public const string FwUpdateResult = nameof(FwUpdateResult);
        }
        #endregion

        #region Values
        /// <summary>
        /// Every code is a string, and the same digit means different things under different keys:
        /// "1" is Window10, WDA1, Yes, LaunchTypeFromFwUpdateNotification, LaunchTimesSubsequent,
        /// ConnectionTypeMiracast and WifiStatusConnected. A value is read correctly only together
        /// with its key.
        /// </summary>
        public class Values
        {
            public const string Window10 = "1";
            public const string WindowsPhone10 = "2";
            public const string WDA1 = "1";
            public const string WDA2 = "2";
            public const string WDA3 = "3";
            public const string AdapterIdUnknown = "0";
            /// <summary>
            /// SendAdapterPINCode maps true to this "1" and false to No, "0".
            /// </summary>
            public const string Yes = "1";
            public const string No = "0";
            public const string Clicked = nameof(Clicked);
            public const string LaunchTypeNormal = "0";
            public const string LaunchTypeFromFwUpdateNotification = "1";
            /// <summary>
            /// SendAppLaunch picks LaunchTimesFirst ("0") when the recorded LaunchTimes flag is
            /// true, and LaunchTimesSubsequent ("1") when it is false.
            /// </summary>
            public const string LaunchTimesFirst = "0";
            public const string LaunchTimesSubsequent = "1";
            public const string WiFiDirect = nameof(WiFiDirect);
            public const string UDP = nameof(UDP);
            public const string HttpSearch = nameof(HttpSearch);
            /// <summary>
            /// SearchDeviceSucceed picks Infracast ("0") when the recorded ConnectionType flag is
            /// true, and Miracast ("1") when it is false.
            /// </summary>
            public const string ConnectionTypeInfracast = "0";
            public const string ConnectionTypeMiracast = "1";
            public const string WifiStatusConnected = "1";
            public const string WifiStatusNotConnected = "0";
            /// <summary>
            /// SendUserAction turns a boxed true into "ON" and false into "OFF".
            /// </summary>
            public const string ON = nameof(ON);
            public const string OFF = nameof(OFF);
            /// <summary>
            /// This is the text "N/A", not a C# null; SendUserAction substitutes it when no new
            /// value is passed, so the property always has a string.
            /// </summary>
            public const string NULL = "N/A";
            public const string UploadCustomizedWallpaperSuccess = "0";
            public const string UploadCustomizedWallpaperFail = "1";
            public const string UploadCustomizedWallpaperFWImageContentError = "2";
            public const string UploadCustomizedWallpaperAppImageContentError = "3";
        }
        #endregion

        #region Enum
        /// <summary>
        /// SendUserAction sends featureName.ToString(), so each member's name is the reported
        /// string (Overscan becomes "Overscan"). Renaming a member changes the sent data;
        /// reordering does not.
        /// </summary>
        public enum FeatureName
        {
            Name,
            Language,
            Overscan,
            AutoUpdateFW,
            DisplayResolutionLink,
            PIN,
            Wallpaper,
            NotificationQuickConnect,
            ShortcutQuickConnect,
            WiFi,
            HDCP,
            PasswordProtection,
            EnablePassword,
            ChangePassword,
            DisablePassword,
            ResetAdapter,
            SendFeedback,
            ThirdPartyNoticesLink,
            PrivacyStatementLink,
            SupportLink,
            SetupLink,
            TroubleshootLink,
            RefreshLink,
        }

        /// <summary>
        /// SearchDeviceFail sends this as (int), so each member's position is its reported code.
        /// Counting from None = 0, HttpNo_WifiDirectNo_Projecting is 5 and SslError is 8. Inserting
        /// or reordering members shifts every later code.
        /// </summary>
        public enum DetectDeviceError
        {
            None,
            HttpYes_WifiDirectNo_DeviceServerNo,
            HttpNo_WifiDirectYes_DeviceServerNo,
            HttpNo_WifiDirectNo_OpenDeviceException,
            HttpNo_WifiDirectNo_OtherException,
            HttpNo_WifiDirectNo_Projecting,
            UdpYes_DeviceServerNo,
            NoProjecting,
            SslError,
        }

        /// <summary>
        /// No explicit values, so Connect is 0, Dismiss 1 and Miss 2 by position; reordering
        /// changes the numbers.
        /// </summary>
        public enum QCNotificationPopUpAction
        {
            Connect,
            Dismiss,
            Miss,
        }

        /// <summary>
        /// Implicit values by position: Success 0, Fail 1, ServerNoResponse 2.
        /// </summary>
        public enum QuickConnectProjectError
        {
            Success,
            Fail,
            ServerNoResponse,
        }

        /// <summary>
        /// Implicit values: Auto 0, Manual 1.
        /// </summary>
        public enum FwUpdateMode
        {
            Auto,
            Manual,
        }

        /// <summary>
        /// Every member has an explicit value, so reordering members leaves the numbers unchanged.
        /// The set mixes 0 to 5 with negatives -1, -2, -5, -9 and -13, and leaves gaps, so a new
        /// member must be given a number not already taken.
        /// </summary>
        public enum FwUpdateResult
        {
            Success = 0,
            Cancel = 1,
            BinPostRequestFail404 = 2,
            BinPostRequestTimeout = 3,
            GetProgressRequest404 = 4,
            GetProgressRequestTimeout = 5,
            FwImageIsIncorrect = -1,
            WriteToRamError = -2,
            FwUpdateFail = -5,
            FirmwareUpdateAborted = -9,
            FwIsProcessingLastPorcess = -13,
        }

        /// <summary>
        /// Implicit values: RestartNow 0, Dismiss 1, Miss 2.
        /// </summary>
        public enum FwRestartNotificationPopUpAction
        {
            RestartNow,
            Dismiss,
            Miss,
        }
        #endregion

        /// <summary>
        /// Both flags start true and are set false by the first send that passes their check.
        /// Nothing in this class sets them back, so each guarded event goes out at most once while
        /// the type's static state lives.
        /// </summary>
        private static bool isFirstSendOverscanValueChanged = true;
        private static bool isFirstSendShowNoDevicePageCount = true;

        #region Count
        /// <summary>
        /// Adapter Info
        /// http 搜索成功
        /// </summary>
        public static void SendHttpSearchSucceedCount()
        {
            // Unlike the methods from SendAppLaunch on, this one has no IsEnable check of its own.
            // Each call logs, adds one count for the event and sends.
            ModernLogging.Debug(nameof(SendHttpSearchSucceedCount));
            TelemetryHelper.Instance.AddCountData(EventName.HttpSearchSucceedCount);
            TelemetryHelper.Instance.Send(true);
        }

        /// <summary>
        /// Adapter Info
        /// WiFi Direct 搜索成功
        /// </summary>
        public static void SendWifiDirectSearchSucceedCount()
        {
            // Same shape as SendHttpSearchSucceedCount, counting WifiDirectSearchSucceedCount
            // instead.
            ModernLogging.Debug(nameof(SendWifiDirectSearchSucceedCount));
            TelemetryHelper.Instance.AddCountData(EventName.WifiDirectSearchSucceedCount);
            TelemetryHelper.Instance.Send(true);
        }

        /// <summary>
        /// Adapter Info
        /// 没检测到设备页面（生成报告时意义不大）
        /// </summary>
        public static void SendShowNoDevicePageCount()
        {
            // One-shot guard: the first call flips the flag and falls through to send, and every
            // later call returns here. Three calls give one count.
            if (isFirstSendShowNoDevicePageCount)
            {
                isFirstSendShowNoDevicePageCount = false;
            }
            else
            {
                return;
            }

            ModernLogging.Debug(nameof(SendShowNoDevicePageCount));
            // Reached only on the first call, so the count for this event is at most 1.
            TelemetryHelper.Instance.AddCountData(EventName.ShowNoDevicePageCount);
            TelemetryHelper.Instance.Send(true);
        }

        /// <summary>
        /// Adapter Info
        /// 设备启动PIN
        /// </summary>
        public static void SendAdapterPINCode(bool isEnablePinCode)
        {
            ModernLogging.Debug(nameof(SendAdapterPINCode));
            // The bool becomes "1" (Values.Yes) or "0" (Values.No) under PINCodeID, then the event
            // is sent at once.
            TelemetryHelper.Instance.AddProperties(EventName.AdapterPINCode, Keys.PINCodeID, isEnablePinCode ? Values.Yes : Values.No);
            TelemetryHelper.Instance.Send(true);
        }

        /// <summary>
        /// Adapter Info
        /// 相同型号的设备升级使用相同的image，计算出客户换设备时，设备图片是否不必要变更
        /// </summary>
        public static void SendUpdateDeviceUseSameImage(int count, string version)
        {
            ModernLogging.Debug(nameof(SendUpdateDeviceUseSameImage));
            // The count goes in as a numeric metric while the version goes in as a string
            // property; both sit on the same event and leave in the one Send below.
            TelemetryHelper.Instance.AddMetrics(EventName.UpdateDeviceUseSameImage, Keys.UpdateCount, count);
            TelemetryHelper.Instance.AddProperties(EventName.UpdateDeviceUseSameImage, Keys.FirmwareVersion, version);
            TelemetryHelper.Instance.Send(true);
        }

        /// <summary>
        /// Feature Usage
        /// 设置密码按钮按下
        /// </summary>
        public static void SendCreatePasswordCount()
        {
            ModernLogging.Debug(nameof(SendCreatePasswordCount));
            // Same log, count, send pattern as the other count methods above, with no IsEnable
            // check.
            TelemetryHelper.Instance.AddCountData(EventName.CreatePasswordCount);
            TelemetryHelper.Instance.Send(true);
        }

        /// <summary>
        /// Feature Usage
        /// 清除密码按钮按下
        /// </summary>
        public static void SendClearPasswordCount()
        {
            ModernLogging.Debug(nameof(SendClearPasswordCount));
            // Same pattern, counting ClearPasswordCount.
            TelemetryHelper.Instance.AddCountData(EventName.ClearPasswordCount);
            TelemetryHelper.Instance.Send(true);
        }

        /// <summary>
        /// Feature Usage
        /// Setup Link按下
        /// </summary>
        public static void SendSetupLinkCount()
        {
            ModernLogging.Debug(nameof(SendSetupLinkCount));
            // Same pattern, counting SetupLinkCount.
            TelemetryHelper.Instance.AddCountData(EventName.SetupLinkCount);
            TelemetryHelper.Instance.Send(true);
        }

        /// <summary>
        /// Feature Usage
        /// Troubleshooting按下
        /// </summary>
        public static void SendTroubleshootingCount()
        {
            ModernLogging.Debug(nameof(SendTroubleshootingCount));
            // Same pattern, counting TroubleshootingCount.
            TelemetryHelper.Instance.AddCountData(EventName.TroubleshootingCount);
            TelemetryHelper.Instance.Send(true);
        }

        /// <summary>
        /// FW Update
        /// 开始固件升级数量
        /// </summary>
        public static void SendFirmwareUpdateStartCount(string currentVersion)
        {
            ModernLogging.Debug(nameof(SendFirmwareUpdateStartCount));
            // Marks a start by setting FirmwareUpdateStartCount to Clicked on the shared
            // FirmwareUpdateTable event. No version property is added.
            TelemetryHelper.Instance.AddProperties(EventName.FirmwareUpdateTable, Keys.FirmwareUpdateStartCount, Values.Clicked);
            TelemetryHelper.Instance.Send(true);
        }

        /// <summary>
        /// FW Update
        /// 结束固件升级数量
        /// </summary>
        public static void SendFirmwareUpdateFinishCount(string newVersion)
        {
            ModernLogging.Debug(nameof(SendFirmwareUpdateFinishCount));
            // A finish sets FirmwareUpdateFinishCount to Clicked and adds the new version under
            // FirmwareVersion, on the same event name the start and failure methods use.
            TelemetryHelper.Instance.AddProperties(EventName.FirmwareUpdateTable, Keys.FirmwareUpdateFinishCount, Values.Clicked);
            TelemetryHelper.Instance.AddProperties(EventName.FirmwareUpdateTable, Keys.FirmwareVersion, newVersion);
            TelemetryHelper.Instance.Send(true);
        }

        /// <summary>
        /// Multiple Adapter History - WDA2 Only
        /// 各版本设备被检测到的次数
        /// </summary>
        public static void SendMultipleAdapterHistoryTable(string currentVersion, string deviceType, IList<DeviceInfoData> data)
        {
            ModernLogging.Debug(nameof(SendMultipleAdapterHistoryTable));

            // The adapter type name reported below is the TelemetryName of the configuration found
            // for deviceType; SendDeviceInfo uses the same lookup.
            var config = ConfigurationInfoBase.GetConfigByVersionType(deviceType);

            // Only the number of entries in data is reported, as a decimal string (three entries
            // become "3"). data must not be null, or reading Count throws before anything is sent.
            TelemetryHelper.Instance.AddProperties(EventName.MultipleAdapterHistoryTable,
                                                    Keys.AdapterCounter,
                                                    data.Count.ToString());

            TelemetryHelper.Instance.AddProperties(EventName.MultipleAdapterHistoryTable,
                                                    Keys.AdapterType,
                                                    config.TelemetryName);

            TelemetryHelper.Instance.AddProperties(EventName.MultipleAdapterHistoryTable,
                                                    Keys.FWVersionNumber,
                                                    currentVersion);

            TelemetryHelper.Instance.Send(true);
        }


        /// <summary>
        /// FW Update
        /// 升级失败数量
        /// </summary>
        public static void SendFirmwareUpdateFailedCount(string newVersion)
        {
            ModernLogging.Debug(nameof(SendFirmwareUpdateFailedCount));
            // Mirrors SendFirmwareUpdateFinishCount but sets FirmwareUpdateFailedCount, so finish
            // and failure differ only by this key.
            TelemetryHelper.Instance.AddProperties(EventName.FirmwareUpdateTable, Keys.FirmwareUpdateFailedCount, Values.Clicked);
            TelemetryHelper.Instance.AddProperties(EventName.FirmwareUpdateTable, Keys.FirmwareVersion, newVersion);
            TelemetryHelper.Instance.Send(true);
        }

        /// <summary>
        /// Notification Center Info
        /// 点击通知中心统计
        /// </summary>
        public static void SendNotificationClickCount()
        {
            ModernLogging.Debug(nameof(SendNotificationClickCount));
            // Same log, count, send pattern, counting NotificationClickCount.
            TelemetryHelper.Instance.AddCountData(EventName.NotificationClickCount);
            TelemetryHelper.Instance.Send(true);
        }

        /// <summary>
        /// 判断是否修改过overscan值
        /// </summary>
        public static void SendAdapterOverscanValueChangedCount(int val)
        {
            // A zero value neither sends nor uses up the flag; only the first non-zero value
            // sends. For the values 0, 0, 3, 5, only the call with 3 sends, and 5 is ignored.
            if (val != 0 && isFirstSendOverscanValueChanged)
            {
                isFirstSendOverscanValueChanged = false;
                ModernLogging.Debug(nameof(SendAdapterOverscanValueChangedCount));
                TelemetryHelper.Instance.AddCountData(EventName.AdapterOverscanValueChangedCount);
                TelemetryHelper.Instance.Send(true);
            }
        }

        public static void SendDeviceInfo(string deviceType, string currentVersion)
        {
            ModernLogging.Debug(nameof(SendDeviceInfo));

            // The configuration for deviceType supplies the adapter type name reported under
            // ActiveAdapterID.
            var config = ConfigurationInfoBase.GetConfigByVersionType(deviceType);

            // Properties go onto two different events, ActiveAdapterType and
            // FirmwareVersionNumberAtStart, and both leave in the single Send at the end.
            TelemetryHelper.Instance.AddProperties(EventName.ActiveAdapterType,
                                                   Keys.ActiveAdapterID,
                                                   config.TelemetryName);

            TelemetryHelper.Instance.AddProperties(EventName.FirmwareVersionNumberAtStart,
                                                   Keys.Version,
                                                   currentVersion);

            TelemetryHelper.Instance.Send(true);
        }

        /// <summary>
        /// WDA3 UX特性
        /// 点击开启App
        /// </summary>
        public static void SendAppLaunch()
        {
            // Returning here, before anything is read or logged, means a disabled helper costs
            // only this check.
            if (!TelemetryHelper.Instance.IsEnable)
            {
                return;
            }

            //首次启动还是每次启动，区分出后续启动
            bool isLaunchTimes = TelemetryDataManager.GetRecordData<bool>(Keys.LaunchTimes);

            //正常启动还是“不支持特性通知那里启动的”
            bool isLaunchType = TelemetryDataManager.GetRecordData<bool>(Keys.LaunchType);

            // The two flags above are read from data recorded earlier under LaunchTimes and
            // LaunchType; this method does not record them itself.
            ModernLogging.Debug(nameof(SendAppLaunch));

            // These three properties carry no value from this method: each takes the value held in
            // cached data under the same key (OS type, OS number, app version).
            TelemetryHelper.Instance.AddPropertiesByCacheData(EventName.AppLaunch,
                                                              Keys.RunningOSType);
            TelemetryHelper.Instance.AddPropertiesByCacheData(EventName.AppLaunch,
                                                              Keys.RunningOSNumber);
            TelemetryHelper.Instance.AddPropertiesByCacheData(EventName.AppLaunch,
                                                              Keys.AppVersion);
            // A true LaunchType flag reports "1" (launched from the firmware-update notification),
            // and false reports "0".
            TelemetryHelper.Instance.AddProperties(EventName.AppLaunch,
                                                   Keys.LaunchType,
                                                   isLaunchType ? Values.LaunchTypeFromFwUpdateNotification : Values.LaunchTypeNormal);
            // Here true reports "0", LaunchTimesFirst, and false reports "1", so a true flag
            // stands for the first launch.
            TelemetryHelper.Instance.AddProperties(EventName.AppLaunch,
                                                   Keys.LaunchTimes,
                                                   isLaunchTimes ? Values.LaunchTimesFirst : Values.LaunchTimesSubsequent);

            TelemetryHelper.Instance.Send(true);
        }


        /// <summary>
        /// WDA3 UX特性
        /// 搜索到设备
        /// </summary>
        public static void SearchDeviceSucceed()
        {
            // Same early return as SendAppLaunch when the helper is disabled.
            if (!TelemetryHelper.Instance.IsEnable)
            {
                return;
            }

            // The recorded ConnectionType flag is read as a bool and mapped to a connection code
            // below.
            bool isConnectionType = TelemetryDataManager.GetRecordData<bool>(Keys.ConnectionType);

            //http搜索成功时，是否连接WiFi
            bool isWifiStatus = TelemetryDataManager.GetRecordData<bool>(Keys.WiFiStatus);

            ModernLogging.Debug(nameof(SearchDeviceSucceed));

            // Six properties come from cached data, including the adapter ID, the FWVersion key
            // and the method by which the device was found.
            TelemetryHelper.Instance.AddPropertiesByCacheData(EventName.SearchDeviceSucceed,
                                                              Keys.RunningOSType);
            TelemetryHelper.Instance.AddPropertiesByCacheData(EventName.SearchDeviceSucceed,
                                                              Keys.RunningOSNumber);
            TelemetryHelper.Instance.AddPropertiesByCacheData(EventName.SearchDeviceSucceed,
                                                              Keys.AppVersion);
            TelemetryHelper.Instance.AddPropertiesByCacheData(EventName.SearchDeviceSucceed,
                                                              Keys.ActiveAdapterID);
            TelemetryHelper.Instance.AddPropertiesByCacheData(EventName.SearchDeviceSucceed,
                                                              Keys.FWVersion);
            TelemetryHelper.Instance.AddPropertiesByCacheData(EventName.SearchDeviceSucceed,
                                                              Keys.DeviceFoundMethod);
            // true gives Infracast "0", false gives Miracast "1".
            TelemetryHelper.Instance.AddProperties(EventName.SearchDeviceSucceed,
                                                   Keys.ConnectionType,
                                                   isConnectionType ? Values.ConnectionTypeInfracast : Values.ConnectionTypeMiracast);
            // true gives "1" (connected), false gives "0".
            TelemetryHelper.Instance.AddProperties(EventName.SearchDeviceSucceed,
                                                   Keys.WiFiStatus,
                                                   isWifiStatus ? Values.WifiStatusConnected : Values.WifiStatusNotConnected);
            // The search duration is taken from time data cached under
            // DeviceFoundTimeInMiliSeconds, not passed in.
            TelemetryHelper.Instance.AddMetricsTimeByCacheData(EventName.SearchDeviceSucceed,
                                                               Keys.DeviceFoundTimeInMiliSeconds);

            TelemetryHelper.Instance.Send(true);
        }


        /// <summary>
        /// WDA3 UX特性
        /// 首次启动app
        /// </summary>
        public static void SendFreRun()
        {
            // Returns with nothing sent while the helper is disabled.
            if (!TelemetryHelper.Instance.IsEnable)
            {
                return;
            }

            ModernLogging.Debug(nameof(SendFreRun));

            // Six properties are taken from cached data: the app version, the WiFi setting and
            // four quick-connect values.
            TelemetryHelper.Instance.AddPropertiesByCacheData(EventName.FreRun,
                                                            Keys.AppVersion);
            TelemetryHelper.Instance.AddPropertiesByCacheData(EventName.FreRun,
                                                            Keys.WiFiSet);
            TelemetryHelper.Instance.AddPropertiesByCacheData(EventName.FreRun,
                                                            Keys.NotificationQuickConnectChanged);
            TelemetryHelper.Instance.AddPropertiesByCacheData(EventName.FreRun,
                                                            Keys.ShortcutQuickConnectChanged);
            TelemetryHelper.Instance.AddPropertiesByCacheData(EventName.FreRun,
                                                            Keys.NotificationQuickConnect);
            TelemetryHelper.Instance.AddPropertiesByCacheData(EventName.FreRun,
                                                            Keys.ShortcutQuickConnect);
            // Three page-duration metrics follow, each read from time data cached under its key,
            // so each page's time must already be recorded when this runs.
            TelemetryHelper.Instance.AddMetricsTimeByCacheData(EventName.FreRun,
                                                            Keys.WiFiPageSpentTimeInMiliSeconds);
            TelemetryHelper.Instance.AddMetricsTimeByCacheData(EventName.FreRun,
                                                            Keys.QuickConnectPageSpentTimeInMiliSeconds);
            TelemetryHelper.Instance.AddMetricsTimeByCacheData(EventName.FreRun,
                                                            Keys.TelemetryPageSpentTimeInMiliSeconds);

            TelemetryHelper.Instance.Send(true);
        }


        /// <summary>
        /// WDA3 UX特性
        /// 非特性用户操作
        /// </summary>
        public static void SendUserAction(FeatureName featureName, object newValue = null)
        {
            // Returns before newValue is normalized or anything is logged.
            if (!TelemetryHelper.Instance.IsEnable)
            {
                return;
            }

            // Normalizes newValue to a string-ready form. null becomes "N/A"; a boxed bool becomes
            // "ON" or "OFF"; anything else is kept and turned into text by ToString below (an int
            // 3 becomes "3", an enum value its member name).
            if (newValue == null)
            {
                newValue = Values.NULL;
            }
            else if (newValue is bool)
            {
                // The is bool test matches only a boxed bool, so strings such as "true" are not
                // converted and go out unchanged.
                newValue = (bool)newValue ? Values.ON : Values.OFF;
            }

            ModernLogging.Debug(nameof(SendUserAction));

            TelemetryHelper.Instance.AddPropertiesByCacheData(EventName.UserAction,
                                                              Keys.AppVersion);
            TelemetryHelper.Instance.AddPropertiesByCacheData(EventName.UserAction,
                                                              Keys.ActiveAdapterID);
            // The feature is reported by member name, for example FeatureName.PIN as "PIN".
            TelemetryHelper.Instance.AddProperties(EventName.UserAction,
                                                   Keys.FeatureName,
                                                   featureName.ToString());
            // newValue cannot be null at this point, because the null case was replaced above, so
            // ToString is always safe to call here.
            TelemetryHelper.Instance.AddProperties(EventName.UserAction,
                                                   Keys.FeatureNewValue,
                                                   newValue.ToString());

            TelemetryHelper.Instance.Send(true);
        }


        /// <summary>
        /// WDA3 UX特性
        /// 上传图片
        /// </summary>
        public static void UploadCustomizedWallpaper()
        {
            // Returns with nothing sent while the helper is disabled.
            if (!TelemetryHelper.Instance.IsEnable)
            {
                return;
            }

            ModernLogging.Debug(nameof(UploadCustomizedWallpaper));

            TelemetryHelper.Instance.AddPropertiesByCacheData(EventName.UploadCustomizedWallpaper,
                                                              Keys.AppVersion);
            TelemetryHelper.Instance.AddPropertiesByCacheData(EventName.UploadCustomizedWallpaper,
                                                              Keys.ActiveAdapterID);
            // The upload result is read from cached data under WallpaperUploadResult and leaves
            // under the key "Result".
            TelemetryHelper.Instance.AddPropertiesByCacheData(EventName.UploadCustomizedWallpaper,
                                                              Keys.WallpaperUploadResult);
            // The upload duration comes from time data cached under
            // WallpaperUploadTimeInMiliSeconds.
            TelemetryHelper.Instance.AddMetricsTimeByCacheData(EventName.UploadCustomizedWallpaper,
                                                               Keys.WallpaperUploadTimeInMiliSeconds);

            TelemetryHelper.Instance.Send(true);
        }


        /// <summary>
        /// WDA3 UX特性
        /// 搜索失败
        /// </summary>
        public static void SearchDeviceFail(Exception errorDetail, string otherMessage = null)
        {
            // Returns while disabled, before the try block, so no error detail is built.
            if (!TelemetryHelper.Instance.IsEnable)
            {
                return;
            }

            // Everything after the IsEnable check is inside this try. An exception from reading
            // data, building the text, querying projection or sending is logged and swallowed, and
            // the caller never sees it.
            try
            {

                ModernLogging.Debug(nameof(SearchDeviceFail));

                // The starting error code is whatever was recorded under DetectDeviceErrorCode;
                // the projection check below may replace it.
                DetectDeviceError value = TelemetryDataManager.GetRecordData<DetectDeviceError>(Keys.DetectDeviceErrorCode);

                // Detail text is built only for a non-null exception. otherMessage is appended
                // inside this branch too, so with a null exception the extra message is not sent.
                if (errorDetail != null)
                {
                    StringBuilder errorDetailsBuilder = new StringBuilder();
                    // The HResult is appended only when Message is present, so an exception
                    // without a message contributes no error code text.
                    if (errorDetail.Message != null)
                    {
                        errorDetailsBuilder.Append(errorDetail.Message);
                        errorDetailsBuilder.Append(" Error code:" + errorDetail.HResult.ToString());
                    }
                    // StackTrace is null for an exception that was created but never thrown; that
                    // part is then skipped.
                    if (errorDetail.StackTrace != null)
                    {
                        errorDetailsBuilder.Append(" StackTrace:" + errorDetail.StackTrace);
                    }
                    // Only one level of inner exception is included: its message and stack trace,
                    // each checked separately.
                    if (errorDetail.InnerException != null && errorDetail.InnerException.Message != null)
                    {
                        errorDetailsBuilder.Append(" InnerException:" + errorDetail.InnerException.Message);
                    }
                    if (errorDetail.InnerException != null && errorDetail.InnerException.StackTrace != null)
                    {
                        errorDetailsBuilder.Append(" InnerException StackTrace:" + errorDetail.InnerException.StackTrace);
                    }

                    // Example: Message "Failed", HResult -1, a stack trace, no inner exception and
                    // otherMessage "retry" give "Failed Error code:-1 StackTrace:<trace> retry".
                    if (otherMessage != null)
                    {
                        errorDetailsBuilder.Append(" " + otherMessage);
                    }

                    TelemetryHelper.Instance.AddProperties(EventName.SearchDeviceFail,
                                                           Keys.DetectDeviceErrorDetail,
                                                           errorDetailsBuilder.ToString());
                }
                

                // global:: forces lookup from the root namespace, so this reaches the Windows
                // projection API. When a projection display is available, the recorded error code
                // is replaced regardless of its earlier value.
                if (global::Windows.UI.ViewManagement.ProjectionManager.ProjectionDisplayAvailable)
                {
                    // The fail-page time is recorded here, before AddMetricsTimeByCacheData reads
                    // the same key below; moving this after that call would send the earlier value
                    // instead.
                    TelemetryDataManager.RecordTime(Keys.FailPageRenderedInMiliSeconds, true);
                    // This replaces the recorded code with 5 (see DetectDeviceError).
                    value = DetectDeviceError.HttpNo_WifiDirectNo_Projecting;
                }
                

                TelemetryHelper.Instance.AddPropertiesByCacheData(EventName.SearchDeviceFail,
                                                          Keys.RunningOSType);
                TelemetryHelper.Instance.AddPropertiesByCacheData(EventName.SearchDeviceFail,
                                                                  Keys.RunningOSNumber);
                TelemetryHelper.Instance.AddPropertiesByCacheData(EventName.SearchDeviceFail,
                                                                  Keys.AppVersion);
                // The enum goes out as its integer, for example HttpNo_WifiDirectNo_Projecting as
                // 5.
                TelemetryHelper.Instance.AddProperties(EventName.SearchDeviceFail,
                                                       Keys.DetectDeviceErrorCode,
                                                       (int)value);
                // The fail-page timing is read from time data under FailPageRenderedInMiliSeconds;
                // in the projection case, that is what RecordTime just stored.
                TelemetryHelper.Instance.AddMetricsTimeByCacheData(EventName.SearchDeviceFail,
                                                                   Keys.FailPageRenderedInMiliSeconds);

                TelemetryHelper.Instance.Send(true);

            }
            catch (Exception ex)
            {
                ModernLogging.Debug(ex);
            }
        }


        /// <summary>
        /// WDA3 特性
        /// 开后台任务开关，并计算客户设置了几个开关
        /// </summary>
        public static void SendBackgroundTaskSwitch()
        {
            // Returns with nothing sent while the helper is disabled.
            if (!TelemetryHelper.Instance.IsEnable)
            {
                return;
            }

            ModernLogging.Debug(nameof(SendBackgroundTaskSwitch));

            TelemetryHelper.Instance.AddPropertiesByCacheData(EventName.BackgroundTaskSwitch,
                                                              Keys.AppVersion);
            TelemetryHelper.Instance.AddPropertiesByCacheData(EventName.BackgroundTaskSwitch,
                                                              Keys.ActiveAdapterID);
            // Three switch states are taken from cached data (notification quick connect, shortcut
            // quick connect and automatic firmware update), so a reader of the event can see how
            // many are on.
            TelemetryHelper.Instance.AddPropertiesByCacheData(EventName.BackgroundTaskSwitch,
                                                              Keys.NotificationQuickConnectStatus);
            TelemetryHelper.Instance.AddPropertiesByCacheData(EventName.BackgroundTaskSwitch,
                                                              Keys.ShortcutQuickConnectStatus);
            TelemetryHelper.Instance.AddPropertiesByCacheData(EventName.BackgroundTaskSwitch,
                                                              Keys.AutoFwUpdateStatus);
            TelemetryHelper.Instance.Send(true);
        }

        /// <summary>
        /// WDA3 特性
        /// 检测到设备，用户使用QC的行为
        /// </summary>
        public static void SendQCNotificationPopUp()
        {
            // Returns with nothing sent while the helper is disabled.
            if (!TelemetryHelper.Instance.IsEnable)
            {
                return;
            }

            ModernLogging.Debug(nameof(SendQCNotificationPopUp));

            TelemetryHelper.Instance.AddPropertiesByCacheData(EventName.QCNotificationPopUp,
                                                              Keys.AppVersion);
            TelemetryHelper.Instance.AddPropertiesByCacheData(EventName.QCNotificationPopUp,
                                                              Keys.ActiveAdapterID);
            // PopUpAction and ActTimeSincePopUpInMiliSeconds are the same two cached keys
            // SendFwRestartNotificationPopUp reads; only the event name separates the two reports.
            TelemetryHelper.Instance.AddPropertiesByCacheData(EventName.QCNotificationPopUp,
                                                              Keys.PopUpAction);
            TelemetryHelper.Instance.AddMetricsTimeByCacheData(EventName.QCNotificationPopUp,
                                                               Keys.ActTimeSincePopUpInMiliSeconds);
            TelemetryHelper.Instance.Send(true);
        }


        /// <summary>
        /// WDA3 特性
        /// QC通知投屏
        /// </summary>
        public static void SendQCNotificationProject()
        {
            // Returns with nothing sent while the helper is disabled.
            if (!TelemetryHelper.Instance.IsEnable)
            {
                return;
            }

            ModernLogging.Debug(nameof(SendQCNotificationProject));

            TelemetryHelper.Instance.AddPropertiesByCacheData(EventName.QCNotificationProject,
                                                              Keys.AppVersion);
            TelemetryHelper.Instance.AddPropertiesByCacheData(EventName.QCNotificationProject,
                                                              Keys.ActiveAdapterID);
            // Result and timing come from cached data; the timing key ProjectCompleteInMiliSeconds
            // is shared with SendQCShortcutProject.
            TelemetryHelper.Instance.AddPropertiesByCacheData(EventName.QCNotificationProject,
                                                              Keys.NotificationProjectResult);
            TelemetryHelper.Instance.AddMetricsTimeByCacheData(EventName.QCNotificationProject,
                                                               Keys.ProjectCompleteInMiliSeconds);
            TelemetryHelper.Instance.Send(true);
        }


        /// <summary>
        /// WDA3 特性
        /// 图标页 Shortcut连接
        /// </summary>
        public static void SendQCShortcutProject()
        {
            // Returns with nothing sent while the helper is disabled.
            if (!TelemetryHelper.Instance.IsEnable)
            {
                return;
            }

            ModernLogging.Debug(nameof(SendQCShortcutProject));

            TelemetryHelper.Instance.AddPropertiesByCacheData(EventName.QCShortcutProject,
                                                              Keys.AppVersion);
            TelemetryHelper.Instance.AddPropertiesByCacheData(EventName.QCShortcutProject,
                                                              Keys.ActiveAdapterID);
            // Same shape as SendQCNotificationProject, but reading ShortcutProjectResult, with the
            // same ProjectCompleteInMiliSeconds timing key.
            TelemetryHelper.Instance.AddPropertiesByCacheData(EventName.QCShortcutProject,
                                                              Keys.ShortcutProjectResult);
            TelemetryHelper.Instance.AddMetricsTimeByCacheData(EventName.QCShortcutProject,
                                                               Keys.ProjectCompleteInMiliSeconds);
            TelemetryHelper.Instance.Send(true);
        }


        /// <summary>
        /// WDA3 特性
        /// 图标页 Shortcut断开
        /// </summary>
        public static void SendQCShortcutDisconnect()
        {
            // Returns with nothing sent while the helper is disabled.
            if (!TelemetryHelper.Instance.IsEnable)
            {
                return;
            }

            ModernLogging.Debug(nameof(SendQCShortcutDisconnect));

            TelemetryHelper.Instance.AddPropertiesByCacheData(EventName.QCShortcutDisconnect,
                                                              Keys.AppVersion);
            TelemetryHelper.Instance.AddPropertiesByCacheData(EventName.QCShortcutDisconnect,
                                                              Keys.ActiveAdapterID);
            // The disconnect result and DisconnectCompleteInMiliSeconds timing come from cached
            // data.
            TelemetryHelper.Instance.AddPropertiesByCacheData(EventName.QCShortcutDisconnect,
                                                              Keys.ShortcutDisconnectResult);
            TelemetryHelper.Instance.AddMetricsTimeByCacheData(EventName.QCShortcutDisconnect,
                                                               Keys.DisconnectCompleteInMiliSeconds);
            TelemetryHelper.Instance.Send(true);
        }


        /// <summary>
        /// WDA3 特性
        /// 提示需要重启的FW遥测
        /// </summary>
        public static void SendFwRestartNotificationPopUp()
        {
            // Returns with nothing sent while the helper is disabled.
            if (!TelemetryHelper.Instance.IsEnable)
            {
                return;
            }

            ModernLogging.Debug(nameof(SendFwRestartNotificationPopUp));

            TelemetryHelper.Instance.AddPropertiesByCacheData(EventName.FwRestartNotificationPopUp,
                                                              Keys.AppVersion);
            TelemetryHelper.Instance.AddPropertiesByCacheData(EventName.FwRestartNotificationPopUp,
                                                              Keys.ActiveAdapterID);
            // Same PopUpAction and ActTimeSincePopUpInMiliSeconds keys as SendQCNotificationPopUp,
            // reported under the restart-notification event.
            TelemetryHelper.Instance.AddPropertiesByCacheData(EventName.FwRestartNotificationPopUp,
                                                              Keys.PopUpAction);
            TelemetryHelper.Instance.AddMetricsTimeByCacheData(EventName.FwRestartNotificationPopUp,
                                                               Keys.ActTimeSincePopUpInMiliSeconds);
            TelemetryHelper.Instance.Send(true);
        }


        /// <summary>
        /// WDA3 特性
        /// WDA固件版本
        /// </summary>
        public static void SendFwVersionInField()
        {
            // Returns with nothing sent while the helper is disabled.
            if (!TelemetryHelper.Instance.IsEnable)
            {
                return;
            }

            ModernLogging.Debug(nameof(SendFwVersionInField));

            TelemetryHelper.Instance.AddPropertiesByCacheData(EventName.FwVersionInField,
                                                              Keys.AppVersion);
            TelemetryHelper.Instance.AddPropertiesByCacheData(EventName.FwVersionInField,
                                                              Keys.ActiveAdapterID);
            // The firmware version is read and sent under "FwVersion" (InFieldFwVersion), along
            // with the cached PendingRestart value.
            TelemetryHelper.Instance.AddPropertiesByCacheData(EventName.FwVersionInField,
                                                              Keys.InFieldFwVersion);
            TelemetryHelper.Instance.AddPropertiesByCacheData(EventName.FwVersionInField,
                                                              Keys.PendingRestart);
            TelemetryHelper.Instance.Send(true);
        }



        /// <summary>
        /// WDA3 特性
        /// 固件升级
        /// </summary>
        public static void SendFwUpdate()
        {
            // Returns with nothing sent while the helper is disabled.
            if (!TelemetryHelper.Instance.IsEnable)
            {
                return;
            }

            ModernLogging.Debug(nameof(SendFwUpdate));

            TelemetryHelper.Instance.AddPropertiesByCacheData(EventName.FwUpdate,
                                                              Keys.AppVersion);
            TelemetryHelper.Instance.AddPropertiesByCacheData(EventName.FwUpdate,
                                                              Keys.ActiveAdapterID);
            // Update mode, the versions before and after, and the result are all taken from cached
            // data under their keys.
            TelemetryHelper.Instance.AddPropertiesByCacheData(EventName.FwUpdate,
                                                              Keys.UpdateMode);
            TelemetryHelper.Instance.AddPropertiesByCacheData(EventName.FwUpdate,
                                                              Keys.FwVersionBeforeUpdate);
            TelemetryHelper.Instance.AddPropertiesByCacheData(EventName.FwUpdate,
                                                              Keys.FwVersionToBeUpdated);
            TelemetryHelper.Instance.AddPropertiesByCacheData(EventName.FwUpdate,
                                                              Keys.FwUpdateResult);
            // The only timing attached is FwBinaryPostCompleteInMilisecond.
            TelemetryHelper.Instance.AddMetricsTimeByCacheData(EventName.FwUpdate,
                                                               Keys.FwBinaryPostCompleteInMilisecond);
            TelemetryHelper.Instance.Send(true);
        }


        /// <summary>
        /// WDA3 特性
        /// Fw升级通知
        /// </summary>
        public static void SendFwUpdateNotificationPopUp(bool isAsync)
        {
            // Returns with nothing sent while the helper is disabled.
            if (!TelemetryHelper.Instance.IsEnable)
            {
                return;
            }

            ModernLogging.Debug(nameof(SendFwUpdateNotificationPopUp));

            TelemetryHelper.Instance.AddPropertiesByCacheData(EventName.FwUpdateNotificationPopUp,
                                                              Keys.AppVersion);
            // Every other method in this class passes true to Send; this one passes the caller's
            // isAsync flag through unchanged.
            TelemetryHelper.Instance.Send(isAsync);
        }
        #endregion
    }
}
