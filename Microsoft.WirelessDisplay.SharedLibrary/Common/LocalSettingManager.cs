using Microsoft.WirelessDisplay.SharedLibrary.Logging;
using Microsoft.WirelessDisplay.SharedLibrary.Models;
using Microsoft.WirelessDisplay.SharedLibrary.Models.Base;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Windows.Storage;

namespace Microsoft.WirelessDisplay.SharedLibrary.Common
{
    public partial class LocalSettingManager
    {
        private static Dictionary<string, LocalSettingManager> instance = new Dictionary<string, LocalSettingManager>();

        /// <summary>
        /// Record what local setting changed
        /// action: list setting changed
        /// </summary>
        private static List<ChangedSettingListData> changedSettingListDataArray = new List<ChangedSettingListData>();


        /// <summary>
        /// 保存<see cref="List{T}"/>数据到文件
        /// 2018/04/27
        /// </summary>
        public delegate void SaveListToLocalSettingFileHandler(string localSettingKey, List<string> data);
        public static SaveListToLocalSettingFileHandler SaveListToLocalSettingFile;

        /// <summary>
        /// 从文件中转换<see cref="List{T}"/>数据
        /// 2018/04/27
        /// </summary>
        public delegate Task<List<string>> LoadListFromLocalSettingFileHandler(string localSettingKey);
        public static LoadListFromLocalSettingFileHandler LoadListFromLocalSettingFile;

        #region Local settings

        private string isFirmwareDownloadingSettingKey = string.Empty;
        private string totalFirmwareFileSizeSettingKey = string.Empty;
        private string localCachedFirmwareVersionKey = string.Empty;

        /// <summary>
        /// Private constructor.
        /// </summary>
        private LocalSettingManager()
        {
        }


        /// <summary>
        /// Create an instance by device information.
        /// </summary>
        /// <param name="deviceInfo">Device information.</param>
        /// <returns>Instance of LocalSettingManager.</returns>
        public static LocalSettingManager GetInstance(DeviceConfigData deviceInfo)
        {
            if (!instance.ContainsKey(deviceInfo.FirmwareID))
            {
                LocalSettingManager manager = new LocalSettingManager();
                manager.isFirmwareDownloadingSettingKey = deviceInfo.GetConfigurationValue(DeviceConfigData.ConfigurationType.IsFirmwareDownloadingSettingKey);
                manager.totalFirmwareFileSizeSettingKey = deviceInfo.GetConfigurationValue(DeviceConfigData.ConfigurationType.TotalFirmwareFileSizeSettingKey);
                manager.localCachedFirmwareVersionKey = deviceInfo.GetConfigurationValue(DeviceConfigData.ConfigurationType.LocalCachedFirmwareVersion);
                instance.Add(deviceInfo.FirmwareID, manager);
            }

            return instance[deviceInfo.FirmwareID];
        }

        /// <summary>
        /// Action list local setting changed.
        /// If a setting related to one action changed,
        /// the settings in a particular setting action will be changed together
        /// </summary>
        public static void LocalSettingChanged()
        {
            lock (changedSettingListDataArray)
            {
                // changed setting -> action pairs, one pair for each subscription that holds the setting
                List<KeyValuePair<string, ChangedSettingListData>> settingActionPairs =
                    new List<KeyValuePair<string, ChangedSettingListData>>();
                List<string> changedKeys = new List<string>();

                //check all actions with the settings if they are changed
                foreach (ChangedSettingListData listData in changedSettingListDataArray)
                {
                    //check all settings related to a action if they are changed
                    foreach (string s in listData.SettingList)
                    {
                        string changeKey = PrefixChangedSetting + s;

                        bool changed = default(bool);
                        if (ApplicationData.Current.LocalSettings.Values.ContainsKey(changeKey) &&
                            ApplicationData.Current.LocalSettings.Values[changeKey] is bool)
                        {
                            changed = (bool)ApplicationData.Current.LocalSettings.Values[changeKey];
                        }

                        if (changed)
                        {
                            // add action, will not add a same action more than once
                            settingActionPairs.Add(new KeyValuePair<string, ChangedSettingListData>(s, settingActionPairs.Any(a => a.Value == listData) ? null : listData));
                            // Removed once every subscription has seen it
                            changedKeys.Add(changeKey);
                        }
                    }
                }

                //Remove changed settings from LocalSettings
                changedKeys.ForEach(k => ApplicationData.Current.LocalSettings.Values.Remove(k));


                // get ChangedSettingListData sort by relate settings
                List<string> allSettings = settingActionPairs.Select(a => a.Key).Distinct().ToList();
                var actions = settingActionPairs.Where(a => a.Value != null && a.Value.DoAction != null);


                foreach (var settingListData in actions)
                {
                    Task.Run(() =>
                    {
                        //start Action
                        settingListData.Value.DoAction(allSettings);
                    });
                }
            }
        }

        /// <summary>
        /// Subscribe a local setting change notification
        /// </summary>
        /// <param name="settings">A local setting is subscribed</param>
        /// <param name="doAction">A local setting is changed</param>
        public static void SubscribeSettingChanges(List<string> settings, Action<List<string>> doAction = null)
        {
            ChangedSettingListData listData = new ChangedSettingListData()
            {
                SettingList = settings,
                DoAction = doAction
            };

            lock (changedSettingListDataArray)
            {
                changedSettingListDataArray.Add(listData);
            }
        }

        /// <summary>
        /// Record what setting changed in local setting
        /// </summary>
        /// <param name="settings"></param>
        public static void RecordSettingChanges(params string[] settings)
        {
            foreach (var s in settings)
            {
                ApplicationData.Current.LocalSettings.Values[PrefixChangedSetting + s] = true;
            }
        }

        /// <summary>
        /// Notify ApplicationData.Current.LocalSettings has been changed.
        /// </summary>
        public static void NotifySettingChanges()
        {
            ApplicationData.Current.SignalDataChanged();
        }

        /// <summary>
        /// Record and notify
        /// </summary>
        /// <param name="settings"></param>
        public static void RecordAndNotifySettingChanges(params string[] settings)
        {
            RecordSettingChanges(settings);
            NotifySettingChanges();
        }
        #endregion

        #region Local storage in seperate device type

        /// <summary>
        /// Get support version uri based on device type.
        /// </summary>
        /// <param name="deviceType">DeviceType.</param>
        /// <returns>Support version uri.</returns>
        public static string GetVersionUrl(string deviceType)
        {
            return GetLocalSettingString(deviceType, VersionUrl);
        }

        /// <summary>
        /// Set support version uri based on device type.
        /// </summary>
        /// <param name="deviceType">DeviceType.</param>
        /// <param name="val">Support version uri.</param>
        public static void SetVersionUrl(string deviceType, string val)
        {
            SetLocalSettingValue(deviceType, VersionUrl, val);
        }

        private const string VersionUrl = "VersionUrl";

        /// <summary>
        /// Get fw package download uri based on device type.
        /// </summary>
        /// <param name="deviceType">DeviceType.</param>
        /// <returns>Fw package download uri.</returns>
        public static string GetFwPackageDownloadUrl(string deviceType)
        {
            return GetLocalSettingString(deviceType, FwPackageDownloadUrl);
        }

        /// <summary>
        /// Set fw package download uri based on device type.
        /// </summary>
        /// <param name="deviceType">DeviceType.</param>
        /// <param name="val">Fw package download uri.</param>
        public static void SetFwPackageDownloadUrl(string deviceType, string val)
        {
            SetLocalSettingValue(deviceType, FwPackageDownloadUrl, val);
        }

        private const string FwPackageDownloadUrl = "FwPackageDownloadUrl";

        /// <summary>
        /// Get fw signature download uri based on device type.
        /// </summary>
        /// <param name="deviceType">DeviceType.</param>
        /// <returns>Fw signature download uri.</returns>
        public static string GetFwSignatureDownloadUrl(string deviceType)
        {
            return GetLocalSettingString(deviceType, FwSignatureDownloadUrl);
        }

        /// <summary>
        /// Set fw signature download uri based on device type.
        /// </summary>
        /// <param name="deviceType">DeviceType.</param>
        /// <param name="val">Fw signature download uri.</param>
        public static void SetFwSignatureDownloadUrl(string deviceType, string val)
        {
            SetLocalSettingValue(deviceType, FwSignatureDownloadUrl, val);
        }

        private const string FwSignatureDownloadUrl = "FwSignatureDownloadUrl";

        /// <summary>
        /// Get cached version file based on device type.
        /// </summary>
        /// <param name="deviceType">DeviceType.</param>
        /// <returns>Cached version file.</returns>
        public static string GetCachedVersionFile(string deviceType)
        {
            return GetLocalSettingString(deviceType, CachedVersionFile);
        }

        /// <summary>
        /// Set cached version file based on device type.
        /// </summary>
        /// <param name="deviceType">DeviceType.</param>
        /// <param name="val">Cached version file.</param>
        public static void SetCachedVersionFile(string deviceType, string val)
        {
            SetLocalSettingValue(deviceType, CachedVersionFile, val);
        }

        private const string CachedVersionFile = "CachedVersionFile";

        /// <summary>
        /// Get release description file based on device type.
        /// </summary>
        /// <param name="deviceType">DeviceType.</param>
        /// <returns>Release description file.</returns>
        public static string GetReleaseDescriptionFile(string deviceType)
        {
            return GetLocalSettingString(deviceType, ReleaseDescriptionFile);
        }

        /// <summary>
        /// Set release description file based on device type.
        /// </summary>
        /// <param name="deviceType">DeviceType.</param>
        /// <param name="val">Release description file.</param>
        public static void SetReleaseDescriptionFile(string deviceType, string val)
        {
            SetLocalSettingValue(deviceType, ReleaseDescriptionFile, val);
        }

        private const string ReleaseDescriptionFile = "ReleaseDescriptionFile";

        /// <summary>
        /// Get telemetry name used for update device use same image file based on device type,
        /// Current using:
        /// 1. Error report check update device use same image.
        /// </summary>
        /// <param name="deviceType">DeviceType.</param>
        /// <returns>Telemetry name.</returns>
        public static string GetTelemetryUpdateDeviceUseSameImage(string deviceType)
        {
            return GetLocalSettingString(deviceType, TelemetryUpdateDeviceUseSameImage);
        }

        /// <summary>
        /// Set telemetry name used for update device use same image file based on device type.
        /// </summary>
        /// <param name="deviceType">DeviceType.</param>
        /// <param name="val">Telemetry name.</param>
        public static void SetTelemetryUpdateDeviceUseSameImage(string deviceType, string val)
        {
            SetLocalSettingValue(deviceType, TelemetryUpdateDeviceUseSameImage, val);
        }

        private const string TelemetryUpdateDeviceUseSameImage = "TelemetryUpdateDeviceUseSameImage";

        #endregion

        #region Local wallpaper settings

        private const string FREDisplayState = "FREDisplayState";
        #endregion

        #region Device help

        /// <summary>
        /// Get fre display state.
        /// </summary>
        /// <param name="deviceType">DeviceType.</param>
        /// <returns>Fre display state.</returns>
        public static bool GetFREDisplayState(string deviceType)
        {
            bool result;
            bool.TryParse(GetLocalSettingString(deviceType, FREDisplayState), out result);
            return result;
        }


        /// <summary>
        /// Set fre display state.
        /// </summary>
        /// <param name="deviceType">DeviceType.</param>
        /// <param name="val">Fre display state.</param>
        public static void SetFREDisplayState(string deviceType, bool val)
        {
            SetLocalSettingValue(deviceType, FREDisplayState, val.ToString());
        }

        #endregion

        #region Data struct

        /// <summary>
        /// 获取当前的连接历史。
        /// </summary>
        public static string ConnectedDeviceHistory
        {
            get { return GetLocalSettingString(); }
            set { SetLocalSettingValue(value); }
        }

        /// <summary>
        /// 获得当前最新版本。当前最新版本依据服务器的返回保存在本地
        /// </summary>
        public static string DeviceNewestVersion
        {
            get { return GetLocalSettingString(); }
            set { SetLocalSettingValue(value); }
        }

        /// <summary>
        /// Gets or sets device list pending for reboot
        /// </summary>
        public static string PendingRebootDeviceList
        {
            get { return GetLocalSettingString(); }
            set { SetLocalSettingValue(value); }
        }

        /// <summary>
        /// Gets or sets newest version after scanning device and when toast if an available version is found
        /// </summary>
        public static string ToastNewestVersionString
        {
            get { return GetLocalSettingString(); }
            set { SetLocalSettingValue(value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether new firmware pushed
        /// If a new version is pushed, but toast has not notified yet when doing scanning,
        /// DeviceFinder.cs status will be Persistent in Discovery
        /// Then FwLoading.xaml status will be Persistent in Discovery and will not be changed until next on navigated(by persistent state)
        /// To handle this case, a global setting will be added to check if the new version is found.
        /// If the global variable is true, a message notification will be elicited when doing discovery
        /// </summary>
        public static string NewFirmwareAvailable
        {
            get { return GetLocalSettingString(); }
            set { SetLocalSettingValue(value); }
        }
        
        /// <summary>
        /// Gets or sets QuickConnect device id and Telemetry name
        /// </summary>
        public static string QuickConnectDeviceId
        {
            get { return GetLocalSettingString(); }
            set
            {
                SetLocalSettingValue(value);
                SetLocalSettingValue(ConfigurationInfoBase.CurrentDeviceConfig.TelemetryName, "QuickConnectDeviceTelemetryName");
            }
        }

        public static string QuickConnectDeviceTelemetryName
        {
            get { return GetLocalSettingString("QuickConnectDeviceTelemetryName"); }
        }

        public static string QuickConnectDeviceName
        {
            get { return GetLocalSettingString(); }
            set { SetLocalSettingValue(value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether using QuickConnect by notification is enabled
        /// </summary>
        public static bool EnableQuickConnectByNotification
        {
            get { return GetLocalSettingBool(); }
            set { SetLocalSettingValue(value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether using QuickConnect by tap on shortcut is enabled
        /// </summary>
        public static bool EnableQuickConnectByShortcut
        {
            get { return GetLocalSettingBool(); }
            set { SetLocalSettingValue(value); }
        }

        /// <summary>
        /// Gets or sets the count of dismissing notification 
        /// </summary>
        public static int DismissNotificationCount
        {
            get { return GetLocalSettingInt(); }
            set { SetLocalSettingValue(value); }
        }

        public static string LastestBTMacAddress
        {
            get { return GetLocalSettingString(); }
            set{ SetLocalSettingValue(value); }
        }

        public static DateTimeOffset LastestBtBeaconHeartbeatDate
        {
            get { return GetLocalSettingData<DateTimeOffset>(); }
            set { SetLocalSettingValue(value); }
        }
        public static bool LastestHDMIActiveStatus
        {
            get { return GetLocalSettingData<bool>(); }
            set { SetLocalSettingValue(value); }
        }

        public static Int16 LastestBtBeaconSignalDB
        {
            get { return GetLocalSettingData<Int16>(); }
            set { SetLocalSettingValue(value); }
        }
        public static string LastestUDPIPAddress
        {
            get { return GetLocalSettingString(); }
            set { SetLocalSettingValue(value); }
        }
        public static string LastestUDPDongleName
        {
            get { return GetLocalSettingString(); }
            set { SetLocalSettingValue(value); }
        }
        public static string LastestUDPModelName
        {
            get { return GetLocalSettingString(); }
            set { SetLocalSettingValue(value); }
        }
        public static string LastestUDPFirmwareVersion
        {
            get { return GetLocalSettingString(); }
            set { SetLocalSettingValue(value); }
        }
        public static DateTimeOffset LastestUDPHeartbeatDate
        {
            get { return GetLocalSettingData<DateTimeOffset>(); }
            set { SetLocalSettingValue(value); }
        }
        public static string LastestLaunchDeviceVersion
        {
            get { return GetLocalSettingString(); }
            set { SetLocalSettingValue(value); }
        }

        public static bool IsKeepAdapterUpToDate
        {
            get { return GetLocalSettingBool(); }
            set { SetLocalSettingValue(value); }
        }

        public static bool IsKeepAdapterUpToDateExist
        {
            get { return !string.IsNullOrEmpty(GetLocalSettingString("IsKeepAdapterUpToDate")); }
        }
        
        public static DateTimeOffset FwManualUpdateHeartbeat
        {
            get { return GetLocalSettingData<DateTimeOffset>(); }
            set { SetLocalSettingValue(value); }
        }

        public static DateTimeOffset FwManualUpdateInterruptedTime
        {
            get { return GetLocalSettingData<DateTimeOffset>(); }
            set { SetLocalSettingValue(value); }
        }

        public static DateTimeOffset FwAutoUpdateHeartbeat
        {
            get { return GetLocalSettingData<DateTimeOffset>(); }
            set { SetLocalSettingValue(value); }
        }

        public static DateTimeOffset FWUpdateBackgroundTaskHeartbeat
        {
            get { return GetLocalSettingData<DateTimeOffset>(); }
            set { SetLocalSettingValue(value); }
        }
        //telemetry
        #region Teleemtry setting

        private const string TelemetrySettingSettingKey = "TelemetrySettingSettingKey";

        /// <summary>
        /// 获取产品改进客户计划的开启状态。(null代表需要弹窗)。
        /// </summary>
        public static bool? IsTelemetryPopup
        {
            get
            {
                if (ApplicationData.Current.LocalSettings.Values[TelemetrySettingSettingKey] == null)
                {
                    return null;
                }

                //尝试解析状态，如果解析失败默认为关闭。
                bool savedTelemetryStatus;
                bool.TryParse(ApplicationData.Current.LocalSettings.Values[TelemetrySettingSettingKey].ToString(), out savedTelemetryStatus);
                return savedTelemetryStatus;
            }
            set
            {
                ApplicationData.Current.LocalSettings.Values[TelemetrySettingSettingKey] = value;
            }
        }

        #endregion


        #region Catch device Ip address
        private const string CatchDeviceIpAddressSettingKey = "CatchDeviceIpAddress";
        private static List<string> cacheDeviceIpAddress;
        public const int MaxCacheCount = 100;

        /// <summary>
        /// 获取ip地址的缓存列表
        /// 2018/04/26
        /// </summary>
        /// <returns>缓存列表</returns>
        public async static Task<List<string>> GetCatchDeviceIpAddress()
        {
            if (cacheDeviceIpAddress == null)
            {
                cacheDeviceIpAddress = await LoadListFromLocalSettingFile(CatchDeviceIpAddressSettingKey) ?? new List<string>();
            }

            return cacheDeviceIpAddress;
        }

        /// <summary>
        /// 向ip地址缓存列表插入地址
        /// 2018/04/27
        /// </summary>
        /// <param name="address">历史地址记录</param>
        public static void AddCatchDeviceIpAddress(string address)
        {
            if (cacheDeviceIpAddress.Contains(address))
            {
                return;
            }

            if (cacheDeviceIpAddress.Count + 1 > MaxCacheCount)
            {
                cacheDeviceIpAddress.RemoveAt(cacheDeviceIpAddress.Count - 1);
            }
            cacheDeviceIpAddress.Insert(0, address);
            SaveListToLocalSettingFile(CatchDeviceIpAddressSettingKey, cacheDeviceIpAddress);
        }
        #endregion
        #endregion

        #region Help Methods

        private static List<string> DictionaryToList(Dictionary<string, string> data)
        {
            List<string> result = new List<string>();
            if (data != null)
            {
                foreach (KeyValuePair<string, string> keyValuePair in data)
                {
                    result.Add("[" + keyValuePair.Key + "],[" + keyValuePair.Value + "]");
                }
            }

            return result;
        }

        private static Dictionary<string, string> ListToDictionary(List<string> data)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            if (data != null)
            {
                foreach (string keyValuePair in data)
                {
                    try
                    {
                        string key = keyValuePair.Substring(1, keyValuePair.IndexOf("],[") - 1);
                        string value = keyValuePair.Substring(keyValuePair.IndexOf("],[") + 3).Trim(']');
                        result[key] = value;
                    }
                    catch (Exception ex)
                    {
                        ModernLogging.Debug("ListToDictionary error:" + ex.Message);
                    }
                }
            }

            return result;
        }
        #endregion

        public bool IsFirmwareDownloading
        {
            get
            {
                bool isDownloading;
                try
                {
                    if (ApplicationData.Current.LocalSettings.Values[isFirmwareDownloadingSettingKey] == null)
                    {
                        isDownloading = false;
                    }
                    else
                    {
                        bool.TryParse(ApplicationData.Current.LocalSettings.Values[isFirmwareDownloadingSettingKey].ToString(), out isDownloading);
                    }
                }
                catch
                {
                    isDownloading = false;
                }

                return isDownloading;
            }
            set
            {
                ApplicationData.Current.LocalSettings.Values[isFirmwareDownloadingSettingKey] = value;
            }
        }

        public int TotalFirmwareFileSize
        {
            get
            {
                try
                {
                    return ApplicationData.Current.LocalSettings.Values[totalFirmwareFileSizeSettingKey] == null
                        ? 0 : (int)ApplicationData.Current.LocalSettings.Values[totalFirmwareFileSizeSettingKey];
                }
                catch
                {
                    return 0;
                }
            }
            set
            {
                ApplicationData.Current.LocalSettings.Values[totalFirmwareFileSizeSettingKey] = value;
            }
        }

        public string LocalCachedFirmwareVersion
        {
            get
            {
                return GetLocalSettingString(localCachedFirmwareVersionKey);
            }
            set
            {
                ApplicationData.Current.LocalSettings.Values[localCachedFirmwareVersionKey] = value;
            }
        }
        #region Help Methods

        public static void RemoveLocalSetting(string key)
        {
            ApplicationData.Current.LocalSettings.Values.Remove(key);
        }

        private static int GetLocalSettingInt([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            int result;
            int.TryParse(GetLocalSettingString(propertyName), out result);
            return result;
        }

        public static bool GetLocalSettingBool([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            bool result;
            bool.TryParse(GetLocalSettingString(propertyName), out result);
            return result;
        }

        private static string GetLocalSettingString([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            if (propertyName == null)
            {
                return null;
            }

            try
            {
                if (ApplicationData.Current.LocalSettings.Values[propertyName] == null)
                {
                    return string.Empty;
                }

                return ApplicationData.Current.LocalSettings.Values[propertyName].ToString();
            }
            catch (Exception ex)
            {
                ModernLogging.Debug("GetLocalSettingString ", ex);
                return string.Empty;
            }
        }

        private static T GetLocalSettingData<T>([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            if (propertyName == null)
            {
                return default(T);
            }

            try
            {
                if (ApplicationData.Current.LocalSettings.Values[propertyName] == null)
                {
                    return default(T);
                }

                return (T)ApplicationData.Current.LocalSettings.Values[propertyName];
            }
            catch (Exception ex)
            {
                ModernLogging.Debug("GetLocalSettingString ", ex);
                return default(T);
            }
        }

        private static string GetLocalSettingString(string deviceVersion, string propertyName)
        {
            if (propertyName == null)
            {
                throw new ArgumentNullException("propertyName");
            }

            try
            {
                if (ApplicationData.Current.LocalSettings.Values[propertyName + "_" + deviceVersion] == null)
                {
                    return string.Empty;
                }

                return ApplicationData.Current.LocalSettings.Values[propertyName + "_" + deviceVersion].ToString();
            }
            catch (Exception ex)
            {
                ModernLogging.Debug("GetLocalSettingString ", ex);
                return string.Empty;
            }
        }
      
        private static void SetLocalSettingValue<T>(string deviceType, string propertyName, T value)
        {
            if (propertyName == null)
            {
                throw new ArgumentNullException("propertyName");
            }

            if (deviceType == null)
            {
                throw new ArgumentNullException("deviceType");
            }

            try
            {
                ApplicationData.Current.LocalSettings.Values[propertyName + "_" + deviceType] = value;
            }
            catch (Exception ex)
            {
                ModernLogging.Debug("SetLocalSettingValue ", ex);
            }
        }

        private static void SetLocalSettingValue<T>(T value, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            if (propertyName == null)
            {
                throw new ArgumentNullException("propertyName");
            }

            try
            {
                ApplicationData.Current.LocalSettings.Values[propertyName] = value;
            }
            catch (Exception ex)
            {
                ModernLogging.Debug("SetLocalSettingValue ", ex);
            }
        }
        #endregion


        private const string PrefixChangedSetting = "Changed_";

    }
}
